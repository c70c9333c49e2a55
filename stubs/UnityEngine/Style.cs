// Stand-in for Unity's UI Toolkit inline style: the properties that the scripts set or read.
namespace UnityEngine.UIElements
{
    public class InlineStyle
    {
        public StyleEnum<Position> position;
        public StyleLength left, top, right, bottom, width, height, maxWidth;
        public StyleLength marginLeft, marginRight, marginTop, marginBottom;
        public StyleLength paddingLeft, paddingRight, paddingTop, paddingBottom;
        public StyleLength borderTopLeftRadius, borderTopRightRadius, borderBottomLeftRadius, borderBottomRightRadius;
        public StyleEnum<FlexDirection> flexDirection;
        public StyleEnum<Justify> justifyContent;
        public StyleEnum<Align> alignItems;
        public StyleFloat flexGrow, opacity;
        public StyleColor backgroundColor, color;
        public StyleEnum<DisplayStyle> display;
        public StyleEnum<WhiteSpace> whiteSpace;
        public StyleEnum<Overflow> overflow;
    }

    /// <summary>
    /// Only pixels exist here; Unity's LengthUnit also has Percent.
    /// </summary>
    public enum LengthUnit
    {
        Pixel
    }

    public struct Length
    {
        public float value;
        public LengthUnit unit;

        public Length(float value, LengthUnit unit = LengthUnit.Pixel)
        {
            this.value = value;
            this.unit = unit;
        }
    }

    public struct StyleLength
    {
        public Length value;
        /// <summary>
        /// Marks a length that was assigned, as opposed to one left at its default; Unity tracks
        /// this with a StyleKeyword, which the stub lacks.
        /// </summary>
        internal bool isSet;

        public StyleLength(float value) : this(new Length(value))
        {
        }

        public StyleLength(Length value)
        {
            this.value = value;
            isSet = true;
        }

        public static implicit operator StyleLength(float value) => new StyleLength(value);
        public static implicit operator StyleLength(Length value) => new StyleLength(value);
    }

    public struct StyleFloat
    {
        public float value;

        public StyleFloat(float value)
        {
            this.value = value;
        }

        public static implicit operator StyleFloat(float value) => new StyleFloat(value);
    }

    public struct StyleColor
    {
        public Color value;

        public StyleColor(Color value)
        {
            this.value = value;
        }

        public static implicit operator StyleColor(Color value) => new StyleColor(value);
    }

    public struct StyleEnum<T> where T : struct, System.Enum
    {
        public T value;

        public StyleEnum(T value)
        {
            this.value = value;
        }

        public static implicit operator StyleEnum<T>(T value) => new StyleEnum<T>(value);
    }

    public enum Position
    {
        Relative,
        Absolute
    }

    public enum FlexDirection
    {
        Column,
        Row
    }

    /// <summary>
    /// Justify, Align and WhiteSpace each keep a single value here, whereas Unity's enums have
    /// several more.
    /// </summary>
    public enum Justify
    {
        FlexStart
    }

    public enum Align
    {
        Center
    }

    public enum DisplayStyle
    {
        Flex,
        None
    }

    public enum WhiteSpace
    {
        Normal
    }

    public enum Overflow
    {
        Visible,
        Hidden
    }
}
