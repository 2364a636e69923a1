/* Stand-in for shell32.dll's SHChangeNotify off Windows: there is no Explorer to tell, so it
   does nothing. Built by the project as libshell32.so beside Everyday-Setup.exe. */
void SHChangeNotify(unsigned int wEventId, unsigned int uFlags, void *dwItem1, void *dwItem2)
{
}
