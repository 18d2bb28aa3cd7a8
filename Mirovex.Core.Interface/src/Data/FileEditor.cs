/*
 * A property-grid editor that lets the user pick an XML file in a modal open-file dialog and
 * stores the chosen path as the property's value.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Design;
using System.ComponentModel;

namespace Mirovex.Core.Interface.Data
{
    class FileEditor : UITypeEditor
    {
        //***************************************************************
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal makes the property grid show a browse button, and pressing it calls EditValue.
            return UITypeEditorEditStyle.Modal;
        }
        //***************************************************************
        public override object EditValue(ITypeDescriptorContext context,
        IServiceProvider provider, Object value)
        {
            OpenFileDialog myDlg = new OpenFileDialog();
            myDlg.Title = "Waveform XML File";
            myDlg.Filter = "XML Files (*.xml)|*.xml";
            myDlg.DefaultExt = "xml";
            DialogResult result = myDlg.ShowDialog();
            // On Cancel the incoming value is returned unchanged, so the property keeps its old
            // path.
            if (result == DialogResult.OK)
            {
                value = myDlg.FileName;
            }
            return value;
        }
        //***************************************************************
    }
}
