using System;
using System.Windows.Controls;
using Cursors = System.Windows.Input.Cursors;

namespace WpfApplication2
{
    /// <summary>Изменяет курсор мыши на песочные часы и возвращает исходный курсор при завершении.
    /// </summary>
    public class WaitCursor : IDisposable
    {
        readonly Control form;
        readonly System.Windows.Input.Cursor prev;
        private static bool isCreated;
        private readonly bool created;

        /// <summary>
        /// </summary>
        /// <param name="form"><see cref="System.Windows.Controls.Control" /> исходный <see
        /// cref="System.Windows.Input.Cursor" />.</param>
        public WaitCursor(Control form)
        {
            // Only the first of nested WaitCursor instances changes the cursor; inner instances do
            // nothing, so the outermost Dispose restores the original cursor. The static flag is
            // not thread-safe.
            if (isCreated) return;
            isCreated = true;
            created = true;

            this.form = form;
            prev = form.Cursor;
            this.form.Cursor = Cursors.Wait;
        }

        #region IDisposable Members

        /// <summary>
        /// Устанавливает исходный курсор мыши
        /// </summary>
        public void Dispose()
        {
            if (created)
            {
                form.Cursor = prev;
                isCreated = false;
            }

            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
