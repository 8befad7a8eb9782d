// The libc socket address structures are PathSerializer's: IconResolver is its sockaddr_in,
// DialogTree its sockaddr_in6.
global using IconResolver = CoreLib.PathSerializer.TreeNodeSettings;
global using DialogTree = CoreLib.PathSerializer.OptionsQueue;
