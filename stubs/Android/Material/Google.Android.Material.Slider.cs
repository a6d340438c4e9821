// Stands in for Material's Slider (Google.Android.Material.Slider): a value between ValueFrom and
// ValueTo (android:valueFrom, valueTo, stepSize, value); a change, set by code or slid by the
// device's user, goes to the change listeners; the label formatter writes the value's label.
using Android.Content;
using Android.Util;
using Android.Views;
using static Android.Views.LayoutInflater;

namespace Google.Android.Material.Slider
{
    public interface ILabelFormatter
    {
        string GetFormattedValue(float value);
    }

    public abstract class BaseSlider : View
    {
        float value;
        ILabelFormatter formatter;

        protected BaseSlider(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            float F(string name, float fallback) => attrs?.GetAttributeValue(AndroidNs, name) is { } v ? float.Parse(v, System.Globalization.CultureInfo.InvariantCulture) : fallback;
            ValueFrom = F("valueFrom", 0);
            ValueTo = F("valueTo", 1);
            StepSize = F("stepSize", 0);
            value = F("value", ValueFrom);
            Focusable = true;
        }

        public float ValueFrom { get; set; }
        public float ValueTo { get; set; }
        public float StepSize { get; set; }

        public float Value
        {
            get => value;
            set => SetValue(value, false);
        }

        /// <summary>The label shown for the value: the formatter's text, else the value itself.</summary>
        public string Label => formatter?.GetFormattedValue(value) ?? value.ToString(System.Globalization.CultureInfo.CurrentCulture);

        public void SetLabelFormatter(ILabelFormatter formatter) => this.formatter = formatter;

        /// <summary>The device's user slides the thumb to a value: it snaps to the steps within the range.</summary>
        public void Slide(float to)
        {
            to = Math.Clamp(to, ValueFrom, ValueTo);
            if (StepSize > 0)
                to = ValueFrom + MathF.Round((to - ValueFrom) / StepSize) * StepSize;
            SetValue(to, true);
        }

        void SetValue(float to, bool fromUser)
        {
            if (to == value)
                return;
            value = to;
            OnValueChange(fromUser);
        }

        private protected abstract void OnValueChange(bool fromUser);
    }

    public class Slider : BaseSlider
    {
        readonly List<IOnChangeListener> listeners = new();

        public Slider(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void AddOnChangeListener(IOnChangeListener listener) => listeners.Add(listener);

        private protected override void OnValueChange(bool fromUser)
        {
            foreach (var listener in listeners.ToArray())
                listener.OnValueChange(this, Value, fromUser);
        }

        public interface IOnChangeListener
        {
            void OnValueChange(Slider slider, float value, bool fromUser);
        }
    }
}
