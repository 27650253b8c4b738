using System.Reflection;

// Information about this assembly is defined by the following attributes. 
// Change them to the values specific to your project.

[assembly: AssemblyTitle("BxPPSBLLModules")]
[assembly: AssemblyDescription("Modular implementation repository for PPS BLL")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("LanriLin.eu GmbH")]
[assembly: AssemblyProduct("BxPPSBLLModules")]
[assembly: AssemblyCopyright("Copyright © LanriLin.eu GmbH 2016")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
[assembly: AssemblyVersion("16.9.26001.26920")]

// The assembly version has the format {Major}.{Minor}.{Build}.{Revision}.
// The form "{Major}.{Minor}.*" will automatically update the build and revision,
// and "{Major}.{Minor}.{Build}.*" will update the revision.
[assembly: AssemblyFileVersion("16.9.1.0")]
