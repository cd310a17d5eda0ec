/*
 * Declares an empty class with no fields or methods, so nothing here runs.
 */
using org.pdfclown.documents.interaction.viewer;
using System.Windows;

namespace MKB2.src.gui {
    class TmpPdfHandler {
    }
}
