namespace Dordetro.Core.Extensions
{
    /// <summary>
    /// Font sizes for CustomNamedSizeExtension; names shared with Xamarin.Forms NamedSize map to it directly.
    /// </summary>
    public enum DordetroNamedSize
    {
        Default,
        VeryLarge,
        Large,
        LargeMedium,
        Medium,
        MediumSmall,
        Small,
        SmallMicro,
        Micro,
        MicroTiny,
        Tiny,
        VeryTiny,
        Normal,
        Title,
        Subtitle,
        Header,
        Body,
        Icon,
        ExtraLarge,
        ExtraSmall,
        FontSmall,
        FontSmaller
    }
}
