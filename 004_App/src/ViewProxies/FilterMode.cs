namespace ViewProxies;

internal enum FilterMode
{
}
