/*
 * Declares a callback type that passes a caption string to its target.
 */
namespace Daltalix;

public delegate void DelegateSetCaption(string caption);
