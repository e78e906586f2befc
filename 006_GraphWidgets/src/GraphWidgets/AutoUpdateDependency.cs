/*
 * Holds a package's manifest, name, path and zip archive, and decides whether that package is
 * licensed for a given mode.
 */
using System.IO.Compression;
using Newtonsoft.Json.Linq;

namespace GraphWidgets
{
    public class LicensePackage
    {
    	public JObject manifest;
    	public string packageName;
    	public string packagePath;
    	public System.IO.Compression.ZipArchive archive;
    }
    public static class LicensePackageExtensions
    {
    	public static bool IsLicensedFor(this LicensePackage package, Seldevel.Licensing.LicenseStatusMode mode)
    	{
    		// Trial mode passes whatever the package state; licensed mode needs a non-null
    		// archive; every other mode fails.
    		if(mode==Seldevel.Licensing.LicenseStatusMode.Trial)
    		{
    			return true;
    		}
    		if(mode==Seldevel.Licensing.LicenseStatusMode.Licensed)
    		{
    			if(package.archive!=null)
    			{
    				return true;
    			}
    			return false;
    		}
    		return false;
    	}
    }
}
