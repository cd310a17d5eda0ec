// Stand-in for the Ookii.Dialogs.Wpf file dialogs: only the members MKB2 calls, handed on to
// WPF's own Microsoft.Win32 file dialogs.
using Microsoft.Win32;

namespace Ookii.Dialogs.Wpf
{
    public abstract class VistaFileDialog
    {
        private readonly FileDialog myDialog;

        protected VistaFileDialog(FileDialog dialog)
        {
            myDialog = dialog;
        }

        public string FileName
        {
            get { return myDialog.FileName; }
            set { myDialog.FileName = value; }
        }

        public string DefaultExt
        {
            get { return myDialog.DefaultExt; }
            set { myDialog.DefaultExt = value; }
        }

        public string Filter
        {
            get { return myDialog.Filter; }
            set { myDialog.Filter = value; }
        }

        public bool? ShowDialog()
        {
            return myDialog.ShowDialog();
        }
    }

    public class VistaSaveFileDialog : VistaFileDialog
    {
        public VistaSaveFileDialog() : base(new SaveFileDialog()) { }
    }

    public class VistaOpenFileDialog : VistaFileDialog
    {
        public VistaOpenFileDialog() : base(new OpenFileDialog()) { }
    }
}
