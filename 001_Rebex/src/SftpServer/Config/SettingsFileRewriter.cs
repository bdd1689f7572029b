/*
 * Rewrites parts of a settings file in place: it finds text with fixed multiline regular
 * expressions and swaps in newly formatted lines. Each public method reads the whole file, builds
 * replacement text from endpoints or a root path, and writes the whole file back. Endpoint lists,
 * alternate endpoints and the root path go through ReplaceSingleMatch, which writes only when its
 * pattern matches exactly once; ReplacePort replaces every match without that check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using YamlDotNet.Serialization;

namespace Rebex.SftpServer.Config;

public static class SettingsFileRewriter
{
    /// <summary>
    /// Multiline makes ^ and $ match at each line boundary, so a pattern can match single lines of
    /// the file.
    /// </summary>
    private static readonly Regex endPointsRegex = new(m.ae(9407), RegexOptions.Multiline);
    private static readonly Regex portRegex = new(m.ae(9323), RegexOptions.Multiline);
    private static readonly Regex secondaryRegex = new(m.ae(9372), RegexOptions.Multiline);
    private static readonly Regex alternateEndPointsRegex = new(m.ae(10027), RegexOptions.Multiline);
    private static readonly Regex rootPathRegex = new(m.ae(10106), RegexOptions.Multiline);

    /// <summary>
    /// Counts matches before replacing. A missing section (zero matches) or an ambiguous one (two
    /// or more) raises InvalidOperationException and leaves the file unwritten.
    /// </summary>
    private static void ReplaceSingleMatch(string path, Regex pattern, string replacement)
    {
        var content = File.ReadAllText(path);
        var matchCount = pattern.Matches(content).Count;
        string updated;
        switch (matchCount)
        {
            case 1:
                updated = pattern.Replace(content, replacement);
                break;
            case 0:
                throw new InvalidOperationException(m.ae(9670));
            default:
                throw new InvalidOperationException(m.ae(9241));
        }

        File.WriteAllText(path, updated);
    }

    public static void ReplaceEndPoints(string path, IReadOnlyList<EndPoint> endPoints)
    {
        while (true)
        {
            // Writes one formatted endpoint per line and adds a final newline, so two endpoints
            // give A, newline, B, newline.
            var lines = string.Join(Environment.NewLine,
                endPoints.Select(FormatEndPoint)) +
                        Environment.NewLine;
            ReplaceSingleMatch(path, endPointsRegex, lines);
            break;
        }
    }

    public static void ReplacePort(string path, IReadOnlyList<EndPoint> endPoints)
    {
        // Zero matches here still writes the file back unchanged. Only the first endpoint's
        // feovi() value is used, and First throws InvalidOperationException on an empty list
        // before anything is written.
        var content = File.ReadAllText(path);
        var updated = Regex.Replace(content, m.ae(9323),
            m.ae(9291) + endPoints.Select(endPoint => $"{endPoint.feovi()}").First(), RegexOptions.Multiline);
        File.WriteAllText(path, updated);
    }

    public static void ReplaceAlternateEndPoints(string path, IReadOnlyList<EndPoint> endPoints)
    {
        while (true)
        {
            var lines = string.Join(Environment.NewLine,
                endPoints.Select(FormatAlternateEndPoint)) +
                        Environment.NewLine;
            ReplaceSingleMatch(path, alternateEndPointsRegex, lines);
            break;
        }
    }

    public static void ReplaceRootPath(string path, string rootPath)
    {
        var escapedRootPath = rootPath.dnwke('\\');
        // Serializing the path as a YAML value writes characters that YAML treats specially in a
        // form the file can read back.
        var serializer = new SerializerBuilder().Build();
        var yaml = serializer.Serialize(escapedRootPath);

        ReplaceSingleMatch(path, rootPathRegex,
            m.ae(9282) + yaml + Environment.NewLine);
    }

    internal static string FormatEndPoint(EndPoint endPoint)
    {
        return m.ae(10068) + endPoint.feovi() + m.ae(10057) + endPoint.lyxtq() + m.ae(10168);
    }

    /// <summary>
    /// Differs from FormatEndPoint only in the fixed text placed between and after the feovi() and
    /// lyxtq() values.
    /// </summary>
    internal static string FormatAlternateEndPoint(EndPoint endPoint)
    {
        return m.ae(10068) + endPoint.feovi() + m.ae(10143) + endPoint.lyxtq() + m.ae(10129);
    }
}
