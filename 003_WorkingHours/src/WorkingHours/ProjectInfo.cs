/*
 * Row model for analytics lists, where a null Project marks the total row. Setters raise nothing,
 * so callers must call RaisePropertyChanged for Info after changing Sum.
 */
using System.ComponentModel;

namespace WorkingHours
{
    internal class ProjectInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string name = "")
        {
            PropertyChanged?.Invoke(this,
                new PropertyChangedEventArgs(name));
        }

        public Project Project { get; set; }

        public bool IsSelected { get; set; }
        public string Info 
        {
            get => (Project?.Name ?? App.GetString("Total")) + Sum;
        }

        public string Sum { get; set; }
        public bool IsRelevant { get; set; }
    }
}
