/*
 * Shows one patch entry whose notes row expands and collapses on each click, with ShowPatchNotes
 * tracking which state it is in.
 */
using System.Windows;
using System.Windows.Controls;

namespace welreTix.client.Controls
{
    /// <summary>
    /// Interaktionslogik für PatchNoteControl.xaml
    /// </summary>
    public partial class PatchNoteControl : UserControl
    {
        /// <summary>
        /// Setting this alone does not resize the row, so callers that expand a note must also set
        /// patchNotesRow.Height.
        /// </summary>
        public bool ShowPatchNotes { get; set; }

        public PatchNoteControl()
        {
            InitializeComponent();
        }

        private void openPatchNotes_Click(object sender, RoutedEventArgs e)
        {

            if (!ShowPatchNotes)
                patchNotesRow.Height = GridLength.Auto;
            else
                patchNotesRow.Height = new GridLength(0);

            ShowPatchNotes = !ShowPatchNotes;
        }
    }

}
