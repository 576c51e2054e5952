/*
 * Reads a string resource by key from the running application's resources.
 */
using System.Windows;

namespace TeView.Common
{
    public class ResourcesHelper
    {
        public static string GetResource(string key) {
            if (Application.Current != null && Application.Current.Resources!=null)
            {
                // A missing key gives null, and a non-string value throws on the cast.
                return (string)Application.Current.Resources[key];
            }
            return null;
        }
    }
}
