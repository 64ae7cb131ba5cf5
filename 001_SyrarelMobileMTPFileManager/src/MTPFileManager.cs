namespace Syrarel.Mobile.MTPFileManager
{
    /// <summary>
    /// Has only an empty constructor; no transfer members exist on this class.
    /// </summary>
    public class MTPFileManager
    {
        public MTPFileManager()
        {
        }
    }
}
