using System;
using System.Windows.Forms;
using System.Security.Cryptography;

namespace common
{
    // Событие начала загрузки/записи
    /// <summary>Called when parser ready for data</summary>
    /// <param name="sender">parent radio parser</param>
    public delegate void eSimple(object sender);
    /// <summary>
    /// General class for administrative control
    /// </summary>
    public class RadioAdmin : UserControl
    {
        /// <summary>Type events</summary>
        public virtual event eSimple OnStart; // начала загрузки/записи
        /// <summary>Type events</summary>
        public virtual event eSimple OnEnd; // начала загрузки/записи
        /// <summary>Type events</summary>
        public virtual event eProgress Progress; // сообщения про процесс
        /// <summary>
        /// Utitlities are busy (in process)
        /// </summary>
        public virtual bool IsRun
        {
            // The base is never running, so callers never have to wait for it to finish.
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Returns connected PORT
        /// </summary>
        public virtual String Port
        {
            get
            {
                // Returns an empty string rather than null when no port is connected.
                return "";
            }
        }
        /// <summary>
        /// Start some work with PORT. All progress in events
        ///    methods OnStart, OnEnd:    = STARTING. OnEnd = DONE. SEE EVENTS ABOVE
        ///    method   Progress:   = ( MAXIMUM - MINIMUM  ) / SIZE CHUNK. THIS METHOD MUST CALL "N" - TIMES DEPEND MAXIMUM, MINIMUM, SIZE CHUNK
        ///                               (Maximum, Value) = (MAXIMUM - MINIMUM,  SIZE CHUNK * times)
        /// </summary>
        /// <param name="Port">e.g. COM1</param>
        public virtual void Start(String Port)
        {
            // The port is dropped here, so a subclass that needs it must override this overload
            // rather than only the parameterless Start. As a worked case for the Progress rule
            // above, a range of 0 to 1000 read in chunks of 100 gives Maximum 1000 and ten calls
            // with Value 100, 200, up to 1000.
            Start();
        }
        /// <summary>
        /// Start some work to connected radio. All progress in events (see above)
        /// </summary>
        public virtual void Start()
        {
        }
        /// <summary>
        /// Stop work
        /// </summary>
        public virtual void Stop()
        {
        }

        // some properties
        /// <summary>
        /// Property for future firm uses, for RSA crypting etc.
        /// </summary>
        public int Key = 0;
        /// <summary>
        /// RSA code
        /// </summary>
        public RSACryptoServiceProvider RSA = null;
    }
}
