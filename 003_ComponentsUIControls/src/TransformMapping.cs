/*
 * Declares three enums; only MaskType fixes a number, Any = 0.
 */
namespace Components.UI.Controls
{
    public enum MaskType
    {
        Any = 0,
        Integer,
        Decimal
    }

    public enum IoChangeType
    {
        In,
        Out,
        Both
    }

    public enum TimecodeBrush
    { 
        TenBrush,
        FiveBrush,
        NormalBrush,
        None
    }
}
