/*
 * Wraps one ResourceSet read from a resource embedded in an assembly, and looks up strings, icons
 * and images by key. A missing or unreadable entry gives a placeholder text, false or null instead
 * of an exception. The set is loaded once in the constructor and shared by every lookup.
 */
using System.Text;
using System.Resources;
using System.Reflection;
using System.Drawing;

namespace Quest.LogReader.SqlServer.Resources
{    
    /// <summary>
    /// Helper class for retrieving the strings from a Resource.
    /// Usage: create an instance of the helper then call the GetResString() method - passing in a string token to get the appropriate string returned.
    /// </summary>
    public class ResourceHelper
    {
        private ResourceSet m_resSet;

        public ResourceHelper(Assembly assembly, string resourceName)
        {
            // A resource name not found in the assembly gives a null stream, which the ResourceSet
            // constructor rejects by throwing.
            m_resSet = new ResourceSet(assembly.GetManifestResourceStream(resourceName));
        }

        public string GetResString(string key)
        {
            string returnVal = string.Empty;

            try
            {
                // The true argument makes the key match ignore case; an unknown key returns null,
                // which the finally block turns into the visible placeholder.
                returnVal = m_resSet.GetString(key, true);
            }
            catch { }
            finally
            {
                if (returnVal == null)
                {
                    returnVal = "!!! -- Variable '" + key + "' does not exist in the resource file -- !!!";
                }
            }

            return returnVal;

        }

        public bool CheckResStringExists(string key)
        {
            string returnVal = string.Empty;

            try
            {
                returnVal = m_resSet.GetString(key, true);
            }
            catch { }

            if (returnVal == null)
            {
                return false;
            }

            return true;
        }

        public Icon GetResIcon (string key)
        {
            Icon icon = null;
            try
            {
                // The as cast yields null when the entry holds some other type, matching the null
                // returned on an exception.
                icon = m_resSet.GetObject(key, true) as Icon;
            }
            catch
            {
                icon = null;
            }

            return icon;
        }

        public Image GetResImage(string key)
        {
            Image image = null;
            try
            {
                image = m_resSet.GetObject(key, true) as Image;
            }
            catch
            {
                image = null;
            }

            return image;
        }
    }
}
