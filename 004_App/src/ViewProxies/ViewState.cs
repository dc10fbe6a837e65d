/*
 * Declares ViewState with no named values; its default is zero.
 */
namespace ViewProxies;

internal enum ViewState
{
}
