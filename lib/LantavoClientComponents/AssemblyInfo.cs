using System.Windows.Markup;

[assembly: XmlnsDefinition( "http://lantavo.de/client/components", "De.Lantavo.Client.Common.Views" )]
[assembly: XmlnsDefinition( "http://lantavo.de/client/components", "De.Lantavo.Client.Common.Converter" )]
