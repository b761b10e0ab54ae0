using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace common
{
    /// <summary>
    /// Radio visualization general class
    /// </summary>
    public class RadioVisualization : UserControl
    {
        // Event is it changed by user
        public virtual event eSimple OnChange;

        
        /// <summary>
        /// Is visualization showing hints
        /// </summary>
        public virtual bool ShowHint
        {
            // Показывать подсказки
            get
            {
                // The base always reports hints as shown and ignores any value that is set.
                return true;
            }
            set
            {
            }
        }
        /// <summary>
        /// Returns current visualized object
        /// </summary>
        /// <returns>Since it is not possible to know what kind of content will be then the
        /// return value is Object</returns>
        public virtual Object GetBox()
        {
            // Returns null when there is no content, so callers must check before casting.
            return null;
        }
        /// <summary>
        /// Change current content to parameter
        /// </summary>
        public virtual bool SetBox(Object obj)
        {
            // The base rejects every object and leaves the current content unchanged.
            return false;
        }
        /// <summary>
        /// Clean current content and fix as new
        /// </summary>
        public virtual bool NewBox()
        {
            // The base does not clear anything and returns false, so a new file starts with the
            // old content unless overridden.
            return false;
        }
        /// <summary>
        /// Priots current content if it's posible
        /// </summary>
        /// <param name="preview">Use previews engine for List</param>
        /// <param name="printer">Name of printer or a * for use default system</param>
        /// <param name="Tittle">Title</param>
        public virtual bool Print(bool preview, string printer, string Tittle)
        {
            // печатает на принтер/предпросмотр mЗаголовок
            return false;
        }
        /// <summary>
        /// Enter current changes
        /// </summary>
        public virtual void EndEdit()
        {
            // Завершение редактирования. Некоторые конроллы запонимают последние вводимые значения.
        }
    }
}
