// Files of this library name the remote enums as RemoteEnums.X (e.g. RemoteEnums.SessionsEnum).
global using RemoteEnums = welreTix.netcore.Data.RemoteObjects.RemoteEnums;
