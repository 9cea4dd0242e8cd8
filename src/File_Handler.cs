using System.Windows.Forms;

namespace File_Functions
{
    public static class File_Handler
    {
        /// <summary>
        /// The dialog starts at the given file; it is replaced only when a file is picked.
        /// </summary>
        public static bool try_select_a_file(ref string file)
        {
            using (var dialog = new OpenFileDialog())
            {
                dialog.FileName = file;
                if (dialog.ShowDialog() != DialogResult.OK) return false;
                file = dialog.FileName;
                return true;
            }
        }

        public static bool try_select_a_directory(out string directory)
        {
            directory = null;
            using (var dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog() != DialogResult.OK) return false;
                directory = dialog.SelectedPath;
                return true;
            }
        }
    }
}
