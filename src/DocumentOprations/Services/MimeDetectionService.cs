/*
 * Works out a file's format from its content rather than its name, using a content inspector that
 * the static constructor builds through reflection from whatever assemblies are already loaded.
 * DetectMimeType returns the MIME type of the inspector's first match. DetectFileExtension takes
 * an extension from that match's definition, then from a fixed MIME-to-extension table, then from
 * the file name. Both methods read the shared Inspector field, and when it is null DetectMimeType
 * returns the generic octet-stream type while DetectFileExtension falls back to the name's
 * extension. Each method catches its own exceptions and returns a fallback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace DocumentOprations.Services
{

    public static class MimeDetectionService
    {
        // Create & cache a single MimeDetective inspector for the process lifetime.
        private static readonly dynamic? Inspector;

        static MimeDetectionService()
        {
            try
            {
                // Search loaded assemblies for compatible builder types by name to avoid requiring an exact nuget reference.
                var asms = AppDomain.CurrentDomain.GetAssemblies();
                Type? defType = null;
                Type? ciType = null;
                // Only assemblies already loaded when the static constructor runs are searched. An
                // assembly that loads later is never seen.
                foreach (var a in asms)
                {
                    Type[] types;
                    // GetTypes can throw, for example with ReflectionTypeLoadException, so such an
                    // assembly is skipped instead of aborting the whole search.
                    try { types = a.GetTypes(); } catch { continue; }
                    foreach (var t in types)
                    {
                        // The ??= keeps the first type found with each name, so a later assembly's
                        // type of the same name does not replace it.
                        if (t.Name == "DefinitionsBuilder") defType ??= t;
                        if (t.Name == "ContentInspectorBuilder") ciType ??= t;
                    }
                    // Scanning stops as soon as both builder types are known.
                    if (defType != null && ciType != null) break;
                }

                if (defType != null && ciType != null)
                {
                    var defBuilder = Activator.CreateInstance(defType)!;
                    var defaultsMethod = defType.GetMethod("Defaults");
                    // Defaults is invoked as a fluent call, and its return value replaces the
                    // builder that Build is later called on. If Defaults is absent, the freshly
                    // created builder is used as it is.
                    if (defaultsMethod != null) defBuilder = defaultsMethod.Invoke(defBuilder, null);

                    var buildDef = defType.GetMethod("Build");
                    // If there is no Build method, definitions stays null and is still assigned to
                    // the inspector builder below.
                    var definitions = buildDef?.Invoke(defBuilder, null);

                    var ciBuilder = Activator.CreateInstance(ciType)!;
                    var definitionsProp = ciType.GetProperty("Definitions");
                    if (definitionsProp != null) definitionsProp.SetValue(ciBuilder, definitions);

                    var buildCi = ciType.GetMethod("Build");
                    Inspector = buildCi?.Invoke(ciBuilder, null);
                }
                else
                {
                    // MimeDetective not present — leave Inspector null and use fallbacks later.
                    Inspector = null;
                }
            }
            catch
            {
                Inspector = null;
            }
        }

        /// <summary>
        /// Detect actual MIME type by analyzing file's binary signature (magic bytes).
        /// Uses MimeDetective for format inspection, does not rely on file extension.
        /// </summary>
        /// <param name="filePath">Full path to the file</param>
        /// <returns>MIME type as detected from file signature, or "application/octet-stream" if unknown</returns>
        public static string DetectMimeType(string filePath)
        {
            try
            {
                if (!File.Exists(filePath))
                    return "application/octet-stream";

                if (Inspector == null)
                    return "application/octet-stream";

                using (var fs = File.OpenRead(filePath))
                {
                    // The dynamic Inspector exposes Inspect(fs)
                    var results = Inspector.Inspect(fs);

                    // An instance FirstOrDefault method on the result type is used if one exists.
                    // Otherwise the result is enumerated as a non-generic IEnumerable. When
                    // results is null, the test is false and the second branch also yields null.
                    dynamic? first = results?.GetType().GetMethod("FirstOrDefault") != null
                        ? results.GetType().InvokeMember("FirstOrDefault", BindingFlags.InvokeMethod, null, results, Array.Empty<object>())
                        : (results as System.Collections.IEnumerable)?.Cast<object>().FirstOrDefault();

                    if (first != null)
                    {
                        // The MIME type is read through the match's Definition property. A null at
                        // any step leaves mime null, and the method falls through to the generic
                        // type.
                        var definitionProp = first.GetType().GetProperty("Definition");
                        var definition = definitionProp?.GetValue(first);
                        var mimeProp = definition?.GetType().GetProperty("MimeType");
                        var mime = mimeProp?.GetValue(definition) as string;
                        if (!string.IsNullOrWhiteSpace(mime))
                            return mime;
                    }
                }
            }
            catch (Exception)
            {
                // If detection fails, return unknown MIME type
            }

            // Reached for a missing file, when there is no inspector or no match, for a blank MIME
            // type, and after any exception.
            return "application/octet-stream";
        }

        /// <summary>
        /// Detect file extension from binary signature instead of relying on current file name.
        /// </summary>
        public static string DetectFileExtension(string filePath)
        {
            try
            {
                // An empty string means no extension could be determined.
                if (!File.Exists(filePath))
                    return string.Empty;

                using (var fs = File.OpenRead(filePath))
                {
                    if (Inspector == null)
                    {
                        // For example, "report.PDF" gives ".PDF", which is returned as "PDF" with
                        // the case unchanged.
                        var ext = Path.GetExtension(filePath);
                        return string.IsNullOrEmpty(ext) ? string.Empty : ext.TrimStart('.');
                    }

                    var results = Inspector.Inspect(fs);

                    dynamic? first = results?.GetType().GetMethod("FirstOrDefault") != null
                        ? results.GetType().InvokeMember("FirstOrDefault", BindingFlags.InvokeMethod, null, results, Array.Empty<object>())
                        : (results as System.Collections.IEnumerable)?.Cast<object>().FirstOrDefault();

                    var definition = first != null ? first.GetType().GetProperty("Definition")?.GetValue(first) : null;

                    if (definition != null)
                    {
                        var defType = definition.GetType();
                        // Candidate property names are tried in this order, and the first that
                        // exists on the definition type is used.
                        var extProp = defType.GetProperty("Extensions")
                            ?? defType.GetProperty("FileExtensions")
                            ?? defType.GetProperty("DefaultExtension")
                            ?? defType.GetProperty("Extension")
                            ?? defType.GetProperty("DefaultFileExtension");

                        // The extension property may be a string collection or a single string; handle both.
                        if (extProp != null)
                        {
                            object? exts = extProp.GetValue(definition);
                            // A plain string is IEnumerable<char>, not IEnumerable<string>, so it
                            // never matches this test and is handled by the else branch. A string
                            // array does match, and its first element is used.
                            if (exts is System.Collections.Generic.IEnumerable<string> extEnum)
                            {
                                var firstExt = extEnum.FirstOrDefault();
                                if (!string.IsNullOrEmpty(firstExt)) return firstExt.TrimStart('.');
                            }
                            else if (exts is string s && !string.IsNullOrEmpty(s))
                            {
                                return s.TrimStart('.');
                            }
                        }
                    }

                    // fallbacks
                    string? detectedMime = null;
                    // This reads the MIME type from the same first match whose definition gave no
                    // usable extension.
                    if (first != null)
                    {
                        var definitionProp = first.GetType().GetProperty("Definition");
                        var mimeDefinition = definitionProp?.GetValue(first);
                        detectedMime = mimeDefinition?.GetType().GetProperty("MimeType")?.GetValue(mimeDefinition) as string;
                    }

                    if (string.IsNullOrEmpty(detectedMime))
                    {
                        // DetectMimeType always returns a non-null string, so detectedMime is a
                        // valid dictionary key below. This opens the file a second time while fs
                        // is still open for reading.
                        detectedMime = DetectMimeType(filePath);
                    }

                    // The lookup ignores case, so "IMAGE/JPEG" maps to "jpg". Octet-stream maps to
                    // an empty string, which fails the non-empty check and falls through to the
                    // file-name extension.
                    var mimeMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    {
                        { "application/pdf", "pdf" },
                        { "image/png", "png" },
                        { "image/jpeg", "jpg" },
                        { "image/jpg", "jpg" },
                        { "image/gif", "gif" },
                        { "text/plain", "txt" },
                        { "application/zip", "zip" },
                        { "application/x-rar-compressed", "rar" },
                        { "application/msword", "doc" },
                        { "application/vnd.openxmlformats-officedocument.wordprocessingml.document", "docx" },
                        { "application/vnd.ms-excel", "xls" },
                        { "application/vnd.ms-powerpoint", "ppt" },
                        { "application/vnd.openxmlformats-officedocument.presentationml.presentation", "pptx" },
                        { "application/octet-stream", string.Empty }
                    };

                    if (mimeMap.TryGetValue(detectedMime, out var fallbackExt) && !string.IsNullOrEmpty(fallbackExt))
                    {
                        return fallbackExt;
                    }

                    // final fallback: existing extension if present
                    var existingExt = Path.GetExtension(filePath);
                    // For example, an unrecognised "data.bin" returns "bin", and "README" with no
                    // extension returns an empty string.
                    return string.IsNullOrEmpty(existingExt) ? string.Empty : existingExt.TrimStart('.');
                }
            }
            catch (Exception)
            {
                // On error, fallback to existing extension
                var existingExt = Path.GetExtension(filePath);
                // This fallback also covers failures from opening the file or from the dynamic
                // calls on the inspector.
                return string.IsNullOrEmpty(existingExt) ? string.Empty : existingExt.TrimStart('.');
            }
        }
    }
}
