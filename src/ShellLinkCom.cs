/// <summary>The Windows shell link object (CLSID_ShellLink).</summary>
[System.Runtime.InteropServices.ComImport]
[System.Runtime.InteropServices.Guid("00021401-0000-0000-C000-000000000046")]
internal class ShellLinkCom
{
}
