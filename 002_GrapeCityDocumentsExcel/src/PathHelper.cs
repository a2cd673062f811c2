/*
 * Splits and joins file paths and http or https addresses. Plain paths go through System.IO.Path
 * and come back with separators switched to the platform's. Addresses keep their scheme and always
 * use forward slashes. GetHttpOrHttps detects the scheme and NormalizeSeparators applies the slash
 * rule for the public methods.
 */
using System;
using System.IO;

namespace GrapeCity.Documents.Excel
{
  internal static class PathHelper
  {
    public static char DirectorySeparator => Path.DirectorySeparatorChar;

    /// <summary>
    /// When either side is empty, the other argument is returned untouched, without separator
    /// normalization.
    /// </summary>
    public static string Combine(string path1, string path2)
    {
      if (string.IsNullOrEmpty(path1))
        return path2;
      return string.IsNullOrEmpty(path2) ? path1 : PathHelper.NormalizeSeparators(Path.Combine(path1, path2));
    }

    /// <summary>
    /// Returns the last path segment with one pair of surrounding square brackets removed, so
    /// "dir/[Book.xlsx]" gives "Book.xlsx". Null, empty or a path ending in a separator gives an
    /// empty string.
    /// </summary>
    public static string GetFileName(string path)
    {
      if (string.IsNullOrEmpty(path))
        return string.Empty;
      string fileName = Path.GetFileName(path);
      if (string.IsNullOrEmpty(fileName))
        return string.Empty;
      if (fileName.StartsWith("[") && fileName.EndsWith("]"))
        fileName = fileName.Substring(1, fileName.Length - 2);
      return fileName;
    }

    public static string GetDirectory(string path)
    {
      // Text with no slash or backslash has no directory and yields an empty string.
      if (string.IsNullOrWhiteSpace(path) || !path.Contains("\\") && !path.Contains("/"))
        return string.Empty;
      string httpOrHttps = PathHelper.GetHttpOrHttps(path);
      if (!string.IsNullOrEmpty(httpOrHttps))
      {
        string str = path.Substring(httpOrHttps.Length);
        return PathHelper.NormalizeSeparators(httpOrHttps + Path.GetDirectoryName(str));
      }
      string directoryName;
      try
      {
        directoryName = Path.GetDirectoryName(path);
      }
      catch (PathTooLongException ex)
      {
        // The caught exception is kept as the inner exception.
        throw new PathTooLongException("The length of an external file path is too long. Please enable long path system wide and set long path aware to true in your application and load this file again.", (Exception) ex);
      }
      if (directoryName == "http:")
        directoryName = "http://";
      else if (directoryName == "https:")
        directoryName = "https://";
      return PathHelper.NormalizeSeparators(directoryName);
    }

    public static string GetRoot(string path)
    {
      if (string.IsNullOrEmpty(path))
        return string.Empty;
      string httpOrHttps = PathHelper.GetHttpOrHttps(path);
      if (!string.IsNullOrEmpty(httpOrHttps))
      {
        string str = path.Substring(httpOrHttps.Length).Replace('\\', '/');
        int num = str.IndexOf('/');
        if (num >= 0)
          str = str.Substring(0, num);
        return httpOrHttps + str;
      }
      string absValue = Path.GetPathRoot(path);
      return PathHelper.NormalizeSeparators(absValue);
    }

    /// <summary>
    /// The prefix test is case-sensitive; an empty string is returned when neither scheme starts
    /// the path.
    /// </summary>
    private static string GetHttpOrHttps(string path)
    {
      if (!string.IsNullOrEmpty(path))
      {
        if (path.StartsWith("http://"))
          return "http://";
        if (path.StartsWith("https://"))
          return "https://";
      }
      return string.Empty;
    }

    /// <summary>
    /// Addresses always get forward slashes and other paths get the platform separator, so the same
    /// input can come out differently on different platforms.
    /// </summary>
    private static string NormalizeSeparators(string path)
    {
      if (string.IsNullOrEmpty(path))
        return string.Empty;
      if (!string.IsNullOrEmpty(PathHelper.GetHttpOrHttps(path)))
        return path.Replace('\\', '/');
      if (PathHelper.DirectorySeparator == '\\')
        path = path.Replace('/', '\\');
      else
        path = path.Replace('\\', '/');
      return path;
    }
  }
}
