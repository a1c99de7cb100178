/*
 * Declares a callback type that passes a caption string for an information dialog.
 */
namespace Daltalix;

public delegate void DelegateShowInfoDialog(string caption);
