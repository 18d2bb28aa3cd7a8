using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace Mirovex.Core.Interface.Data
{
    /// <summary>
    /// Property editor that lets the user pick the CSV file to save waveform data to.
    /// </summary>
    internal class SaveFileEditor : UITypeEditor
    {
        /// <summary>
        /// The editor is shown as a modal dialog.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal makes the property grid show a button that opens EditValue.
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// Shows a save file dialog and returns the chosen file name, or the unchanged value if cancelled.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Title = "Waveform CSV Data File";
            dialog.Filter = "CSV Files (*.csv)|*.csv";
            dialog.DefaultExt = "csv";
            // Shown with no owner window.
            DialogResult result = dialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                value = dialog.FileName;
            }
            // On cancel the original value is returned, so the property is left unchanged.
            return value;
        }
    }
}
