// Stands in for the internal wiring between the assemblies of the Syncfusion Xamarin.Forms packages.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Syncfusion.SfImageEditor.XForms")]
[assembly: InternalsVisibleTo("Syncfusion.SfSignaturePad.XForms")]
