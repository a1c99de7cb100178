/*
 * Declares a callback type that passes an integer progress value to its target.
 */
namespace Daltalix;

public delegate void DelegateSetProgress(int value);
