// Part of the Android host stand-in: the host engine is reachable from every namespace of the stand-in.
global using AndroidHost = Android.App.AndroidHost;
