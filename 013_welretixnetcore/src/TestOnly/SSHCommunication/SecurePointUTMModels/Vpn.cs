/*
 * Declares a model type that has no members.
 */
namespace welreTix.netcore.TestOnly.SSHCommunication.SecurePointUTMModels;

public class Vpn{}
