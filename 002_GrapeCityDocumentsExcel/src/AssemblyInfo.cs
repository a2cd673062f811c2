using System;
using System.Resources;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;

[assembly: AssemblyTitle("GrapeCity Documents for Excel")]
[assembly: AssemblyCompany("GrapeCity inc.")]
[assembly: AssemblyProduct("GrapeCity Documents for Excel")]
[assembly: AssemblyCopyright("Copyright (c) GrapeCity, Inc. All rights reserved.")]

[assembly: NeutralResourcesLanguage("en-US", UltimateResourceFallbackLocation.MainAssembly)]
[assembly: ComVisible(false)]

[assembly: CLSCompliant(true)]
[assembly: AssemblyVersion("9.1.4.0")]
[assembly: AssemblyFileVersion("9.1.4.0")]
[assembly: AssemblyInformationalVersion("9.1.4")]
