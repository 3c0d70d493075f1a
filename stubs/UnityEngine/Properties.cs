// Stand-in for the Unity engine: the plug-in stand-ins reach the world's frame hooks.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Plugins")]
