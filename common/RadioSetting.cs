using System.ComponentModel;
using System.Windows.Forms;

namespace common
{
    /// <summary>
    /// General radio parameters
    /// </summary>
    public class RadioSetting : Component
    {
        // the component, control inherited from this class must have
        // a fuction "public virtual bool Show()" that returns false,
        // if the settings had been changed, returns true
        public virtual bool Show()
        {
            // The base reports no change, so a subclass that does not override Show never signals
            // that settings were altered.
            return false;
        }
    }
}
