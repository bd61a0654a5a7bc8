// Namespace named only in a using of UIPopupInfo.cs.
namespace ClientServerCommon
{
}
