using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Xml;

namespace common
{
    // Параметры для сигнализации об ошибке
    /// <summary>Error</summary>
    /// <param name="sender">parent radio parser</param>
    /// <param name="Code">error code</param>
    /// <param name="Error">description of error</param>
    public delegate void eError(object sender, int Code, string Error);

    // Параметры прогресса процесса обмена информацией с радиостанцией передаются через событие OnProgress
    /// <summary>Progress some process.</summary>
    /// <param name="sender">parent radio parser</param>
    /// <param name="Maximum">maximum value of progress state</param>
    /// <param name="Value">current value of progress state</param>
    public delegate void eProgress(object sender, int Maximum, int Value);

    // eSimple2 используется в событиях начатиа считывания/записи информации в радиостанции, эти события
    // вызываются, когда завершена подготовке, и непосредственно начинается запись/чтение из радиостанции
    // тут как раз можно блокировать пульт. а после OnLoad/OnSave блокировку снимать.
    /// <summary>Called when parser ready for data</summary>
    /// <param name="sender">parent radio parser</param>
    /// <param name="Success">true if success, else false</param>
    public delegate void eSimple2(object sender, bool Success);

    /// <summary>eInfo will be called when parser get information from radio</summary>
    /// <param name="sender">parent radio parser</param>
    /// <param name="Info">information from radio</param>
    /// <param name="Success">true if success, else false</param>
    public delegate void eInfo(object sender, Object Info, bool Success);

    /// <summary>For protect driver snap into</summary>
    /// <param name="sender">parent radio parser</param>
    /// <param name="iKey">KEY</param>
    /// <param name="sInfo">DateTime</param>
    /// <param name="cRSA">RES RSA code</param>
    /// <param name="code">error code</param>
    public delegate void eSignatureCheck(object sender, int iKey, DateTime sInfo, ref RSACryptoServiceProvider cRSA, int code);

    /// <summary>
    /// Radio parser general class
    /// </summary>
    public class RadioParser : Component
    {
        #region Protect driver snap into
        // use with [RSA]
        /// <summary>For protect driver snap into</summary>
        /// <param name="iKey">KEY</param>
        /// <param name="cRSA">RES RSA code</param>
        /// <returns>true if RSA code exists</returns>
        public virtual bool SetKey(int iKey, RSACryptoServiceProvider cRSA)
        {
            // The base has no key handling and always returns false; a plug-in that checks keys
            // must override this.
            return false;
        }
        #endregion

        /// <summary>Type events</summary>
        public virtual event eError Error; // информация об ошибках возник. в процессе обмена
        /// <summary>Type events</summary>
        public virtual event eProgress Progress; // сообщения для отображения
        /// <summary>Type events</summary>
        public virtual event eSimple2 OnLoad; // начала загрузки/записи
        /// <summary>Type events</summary>
        public virtual event eSimple2 OnSave; // начала загрузки/записи
        /// <summary>Type events</summary>
        public virtual event eInfo OnGetInfo; // считана/запис. появилась инфо
        /// <summary>Type events</summary>
        public virtual event eSignatureCheck OnKeyRequired; // для защиты

        #region Simple functions are common to all parser
        /// <summary>
        /// Parser may be busy (in process)
        /// </summary>
        public virtual bool IsBusy
        {
            // The base is never busy, so callers may start a new exchange at once unless a
            // subclass overrides this.
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Checks a radio with preset parameters is connected to a serial port
        /// </summary>
        /// <param name="port">e.g. COM1</param>
        /// <returns>true if this radio is connected</returns>
        public virtual bool GetRadioInfo(string port)
        {
            // The port argument is dropped here, so a subclass that only overrides the
            // parameterless form checks its preset port instead.
            return GetRadioInfo();
        }
        /// <summary>
        /// Checks a radio with preset parameters is connected to a serial port
        /// or address
        /// </summary>
        /// <returns></returns>
        public virtual bool GetRadioInfo()
        {
            // The base finds no radio and raises no OnGetInfo, so callers get false without any
            // event.
            return false;
        }
        /// <summary>
        /// returns the general information about the parser
        /// </summary>
        /// <returns>contains [driver version][license]!![model]![parser_creator](if use)</returns>
        public virtual string[] GetParserInfo()
        {
            // The base returns null rather than an empty array, so callers must check for null
            // before reading the fields.
            return null;
        }
        /// <summary>
        /// searches parameters required for parser
        /// </summary>
        /// <param name="doc">XmlDocument</param>
        /// <param name="radio">output parameter XmlNode "radio" type</param>
        /// <returns>true if no errors</returns>
        public virtual bool Search(XmlDocument doc, ref XmlNode radio)
        {
            // The base leaves radio unchanged and returns false, so a caller must not use the ref
            // node after a false result.
            return false;
        }
        /// <summary>
        /// Loads xml file for parser
        /// </summary>
        /// <param name="radio">XmlNode "radio" type</param>
        /// <returns>true if no errors</returns>
        public virtual int LoadXML(XmlNode radio)
        {
            // The base returns -100 to mean not supported; callers should treat any negative
            // result as failure.
            return -100;
        }
        /// <summary>
        /// Searches mentioned taging in all cell in a data file
        /// </summary>
        /// <param name="radio">XmlNode "radio" type</param>
        /// <returns>true if no errors</returns>
        public virtual int SaveXML(XmlDocument doc, ref XmlNode radio)
        {
            // The base writes nothing into doc and returns -100, so an unsupported parser leaves
            // the document unchanged.
            return -100;
        }
        /// <summary>
        /// Start loading mentioned COM port
        /// </summary>
        /// <param name="port">e.g. COM1</param>
        /// <returns>> 0 if no errors</returns>
        public virtual int BeginLoad(string port)
        {
            // The port is dropped and the parameterless BeginLoad runs, which returns -100 unless
            // a subclass overrides it.
            return BeginLoad();
        }
        /// <summary>
        /// Start save in radio
        /// </summary>
        /// <param name="port">e.g. COM1</param>
        /// <returns>> 0 if no errors</returns>
        public virtual int BeginSave(string port)
        {
            // The port is dropped here, so a subclass must override this overload if the port it
            // is given matters.
            return BeginSave();
        }
        /// <summary>
        /// Start save in radio
        /// </summary>
        /// <param name="mode">
        /// 0 - only probe required (programm all)
        /// 1 - default save mode (program only channels you changed)
        /// 2 - program only channels you changed and without calibration changes (For Tait radios only)
        /// </param>
        /// <returns>> 0 if no errors</returns>
        public virtual int BeginSave(int mode)
        {
            // The mode is ignored here, so every mode behaves like the parameterless save unless a
            // subclass overrides it.
            return BeginSave();
        }
        /// <summary>
        /// Start loading radio, you must pre-subscribe eError, eProgress and
        /// eInfo events
        /// </summary>
        /// <returns>> 0 if no errors</returns>
        public virtual int BeginLoad()
        {
            // The base starts nothing and raises no events; -100 is not above zero, so callers see
            // a failure.
            return -100;
        }
        /// <summary>
        /// Start saving information in radio
        /// </summary>
        /// <returns>> 0 if no errors</returns>
        public virtual int BeginSave()
        {
            // The base writes nothing to the radio and returns -100, which callers must treat as
            // failure.
            return -100;
        }
        /// <summary>
        /// Returns current start content
        /// </summary>
        /// <returns>Since it is not possible to know what kind of content will be then the
        /// return value is Object</returns>
        public virtual Object GetBox()
        {
            // Returns null when the parser keeps no data, so callers must check for null before
            // casting.
            return null;
        }
        /// <summary>
        /// Returns current start content
        /// It is required to use it with radio control
        /// </summary>
        /// <returns>true if no errors</returns>
        public virtual bool SetBox(Object obj)
        {
            // The base rejects every object; a subclass decides which content types it accepts.
            return false;
        }
        // Cleaning info box if available
        public virtual void Clear()
        {
            // Должен обеспечить очистку контейнера данных для создания нового файла
        }
        /// <summary>
        /// Change a part or all of range channels structure if available
        /// It is required to use it with radio control
        /// </summary>
        /// <returns>true if supported</returns>
        public virtual bool ChageRange(int[] frn)
        {
            // необходимо использовать вместе с radio control
            return false;
        }
        #endregion
    }
}
