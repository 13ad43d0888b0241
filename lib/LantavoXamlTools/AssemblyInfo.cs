using System.Windows.Markup;

[assembly: XmlnsDefinition( "http://lantavo.de/client/xamltools", "De.Lantavo.Client.XamlTools" )]
[assembly: XmlnsDefinition( "http://lantavo.de/client/xamltools", "De.Lantavo.Client.XamlTools.Views" )]
[assembly: XmlnsDefinition( "http://lantavo.de/client/xamltools", "De.Lantavo.Client.XamlTools.ViewHelpers" )]
