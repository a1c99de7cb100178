/*
 * Declares a parameterless callback type for closing a splash screen.
 */
namespace Daltalix;

public delegate void DelegateCloseSplash();
