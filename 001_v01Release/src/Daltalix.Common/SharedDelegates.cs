/*
 * Callback signatures taking a caption string, an integer progress, or nothing.
 */
namespace Daltalix.Common
{
    public delegate void DelegateSetCaption(string caption);
    public delegate void DelegateSetProgress(int value);
    public delegate void DelegateCloseSplash();
}
