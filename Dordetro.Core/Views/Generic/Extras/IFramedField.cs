namespace Dordetro.Core.Views.Generic.Extras
{
    /// <summary>
    /// A field that knows the frame drawn around it.
    /// </summary>
    public interface IFramedField
    {
        void setFrame(DordetroFrame frame);
    }
}
