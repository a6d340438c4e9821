/*
 * Two key types whose Equals and GetHashCode combine a required first value with an optional
 * second. Equality goes through CompareTo, and the hash is the sum of both member hashes. A null
 * second value contributes zero to the hash.
 */
namespace WorkingHours;

internal sealed class MyGrouping
{
    public IComparable Column1 { get; set; }

    public IComparable Column2 { get; set; }

    public override bool Equals(object obj)
    {
        var b = (MyGrouping)obj;
        var first = Column1.CompareTo(b.Column1) == 0;
        var second = true;
        // With Column2 null, only Column1 decides equality, and the other object's Column2 is not
        // consulted.
        if (Column2 != null)
        {
            second = Column2.CompareTo(b.Column2) == 0;
        }
        return first && second;
    }

    public override int GetHashCode()
    {
        int first = Column1.GetHashCode();
        int second = 0;
        if (Column2 != null)
        {
            second = Column2.GetHashCode();
        }
        // Example: hashes 7 and 3 give 10.
        return first + second;
    }
}

internal sealed class MyGrouping2
{
    public WorkUnit WorkUnit { get; set; }

    public Tag Tag { get; set; }

    public override bool Equals(object obj)
    {
        var b = (MyGrouping2)obj;
        var first = WorkUnit.CompareTo(b.WorkUnit) == 0;
        var second = true;
        // Same rule as MyGrouping: a null Tag leaves WorkUnit alone to decide.
        if (Tag != null)
        {
            second = Tag.CompareTo(b.Tag) == 0;
        }
        return first && second;
    }

    public override int GetHashCode()
    {
        int first = WorkUnit.GetHashCode();
        int second = 0;
        if (Tag != null)
        {
            second = Tag.GetHashCode();
        }
        return first + second;
    }
}
