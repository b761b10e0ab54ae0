/*
 * Base Windows Forms control whose virtual members report not running and an empty port, and whose
 * Start and Stop do nothing until a subclass overrides them.
 */
using System;
using System.Windows.Forms;

namespace common
{
    public class RadioControl : UserControl
    {
        public virtual bool IsRun
        {
            get
            {
                return false;
            }
        }
        public virtual String Port
        {
            get
            {
                return "";
            }
        }
        /// <summary>
        /// This overload does not call the parameterless Start, so a subclass that overrides only
        /// Start() gets no work from this call.
        /// </summary>
        public virtual void Start(String Port)
        {
        }
        public virtual void Start()
        {
        }
        public virtual void Stop()
        {
        }
    }
}
