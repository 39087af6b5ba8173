/*
 * Exposes build identification as static read-only properties: a revision tag, major, minor, OEM
 * and build numbers, and a build-time string, each fixed by its initializer.
 */
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Security.Authentication;
using System.Collections.Concurrent;

public class VersionInfo
{
    public static string r_reversion { get; } = "r1";
    public static int r_major { get; } = 2;
    public static int r_minor { get; } = 0;
    public static int r_oem { get; } = 0;
    public static int r_build { get; } = 3;
    public static string r_buildtime { get; } = "2026-08-07 14:44:20";
}
