// Stand-in for the Unity engine: the plug-in stand-ins reach the world's frame hooks (the Google VR
// one builds with the app).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Plugins")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Horizons")]
