namespace Docunet.Enumerations
{
    /// <summary>
    /// The three pinnable panes of the viewer; the names are also the TogglePinCommand parameters.
    /// </summary>
    public enum LayoutPin
    {
        LeftPin,
        TopPin,
        BottomPin
    }
}
