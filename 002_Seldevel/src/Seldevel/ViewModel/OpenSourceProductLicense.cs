/*
 * Plain data holder for one license entry, filled by the resource parser in the about page and
 * handed to its template.
 */
using System.Reflection;

namespace Seldevel.ViewModel
{
    /// <summary>
    /// Information of an opensource license utilization.
    /// 开源许可证的信息。
    /// </summary>
    [Obfuscation(ApplyToMembers = true, Exclude = true)]
    public class OpenSourceProductLicense
    {
	    public string ID { get; set; }
	    public string ProductName { get; set; }
	    public string LicenseType { get; set; }
	    public string LicenseLink { get; set; }
	    public string LicenseContent { get; set; }
    } 
}
