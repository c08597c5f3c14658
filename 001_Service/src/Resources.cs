namespace QuataVik.Enterpise.Service
{
    /// <summary>
    /// Marker class of the service's localized strings (Resources/Resources.resx).
    /// </summary>
    public class Resources
    {
    }
}
