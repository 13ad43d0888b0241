// Stands in for the XML namespace mappings of the third-party ribbon, data grid and editors.
using System.Windows.Markup;

[assembly: XmlnsDefinition( "http://infragistics.com/Windows", "Infragistics.Windows.Ribbon" )]
[assembly: XmlnsDefinition( "http://infragistics.com/Ribbon", "Infragistics.Windows.Ribbon" )]
[assembly: XmlnsDefinition( "http://infragistics.com/DataPresenter", "Infragistics.Windows.DataPresenter" )]
[assembly: XmlnsDefinition( "http://infragistics.com/Editors", "Infragistics.Windows.Editors" )]
