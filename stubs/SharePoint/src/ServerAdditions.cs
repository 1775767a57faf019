// Stand-in for the SharePoint 2007 server: lets the stand-in SharePoint server program (stubs/SharePointServer),
// which answers the web services over this object model, and the tests that fill its store reach the store's
// internal members (the XML of webs, lists, fields, views and groups).
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("SharePointServer")]
[assembly: InternalsVisibleTo("Brabefen.Tests")]
