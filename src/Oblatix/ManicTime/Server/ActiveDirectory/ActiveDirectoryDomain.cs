/*
 * A record holding one Active Directory domain name, compared by value.
 */
namespace Oblatix.ManicTime.Server.ActiveDirectory;

public record ActiveDirectoryDomain(string Name);
