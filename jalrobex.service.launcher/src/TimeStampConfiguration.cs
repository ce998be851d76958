namespace jalrobex.service.launcher
{
    /// <summary>Reads only the TimeStamp of a saved cash box configuration.</summary>
    public class TimeStampConfiguration
    {
        public long TimeStamp { get; set; }
    }
}
