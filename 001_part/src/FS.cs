/*
 * Wraps System.IO for text and byte files and adds gzip and zip helpers. Load and LoadBytes return
 * null when a file is missing or when a read error occurs, which they log. Save creates the parent
 * folder before writing. Zip and Unzip with a path work on a gzip file whose name gets .gz
 * appended on both sides. The byte-array Zip and Unzip build a zip archive in memory with a single
 * entry named data. GZipForServer and UnGZipFromServer work on raw gzip bytes.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System;
using System.Text;
using Cysharp.Threading.Tasks;
using UnityEngine;

public static class FS {

   public class FileLoadResult {
      public string data;
   }

   public static bool Exists(string path) => File.Exists(path);

   public static void Delete(string path) {
      if (File.Exists(path)) File.Delete(path);
   }

   /// <summary>
   /// Contains no await, so the file is read synchronously on the calling thread and the returned
   /// task is already complete.
   /// </summary>
   public static async UniTask<string> LoadAsync(string path) {
      return Load(path);
   }

   public static string Load(string path) {
      try {
         if(File.Exists(path)) {
            return File.ReadAllText(path);
         }
      } catch(Exception e) {
         Debug.LogException(e);
      }

      return null;
   }

   public static byte[] LoadBytes(string path) {
      try {
         if(File.Exists(path)) {
            return File.ReadAllBytes(path);
         }
      } catch(Exception e) {
         Debug.LogException(e);
      }
      return null;
   }

   public static void Save(string folder, string fileName, string content) => Save(Path.Combine(folder, fileName), content);

   /// <summary>
   /// Unlike Load, this method does not catch write failures; they reach the caller. An existing
   /// file is overwritten.
   /// </summary>
   public static void Save(string path, string content) {
      EnsureDirectory(path);
      File.WriteAllText(path, content);
   }

   public static void Save(string folder, string fileName, byte[] bytes) => Save(Path.Combine(folder, fileName), bytes);

   public static void Save(string path, byte[] bytes) {
      EnsureDirectory(path);
      File.WriteAllBytes(path, bytes);
   }

   private static void EnsureDirectory(string path) {
      string dir = Path.GetDirectoryName(path);
      if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
   }

   public static void Zip(string folder, string fileName, string data) => Zip(Path.Combine(folder, fileName), data);
   public static void Zip(string path, string data) {
      // Appends .gz, so Zip("a/b", ...) writes a/b.gz. Unzip(string) appends the same suffix, so
      // callers pass the same path to both.
      path += ".gz";
      var bytes = Encoding.UTF8.GetBytes(data);
      using (var originalFileStream = File.Create(path)) {
         using (var compressionStream = new GZipStream(originalFileStream, CompressionMode.Compress)) {
            compressionStream.Write(bytes, 0, bytes.Length);
         }
      }
   }

   /// <summary>
   /// Both Unzip overloads look up the entry name data. The writer is disposed before the archive,
   /// so its buffered text reaches the entry before the archive is finalized.
   /// </summary>
   public static byte[] Zip(string data) {
      using (var outStream = new MemoryStream()) {
         using (var archive = new ZipArchive(outStream, ZipArchiveMode.Create)) {
            using (var s = archive.CreateEntry("data").Open())
            using (var writer = new StreamWriter(s)) {
               writer.Write(data);
            }
         }

         // ToArray copies only the written archive bytes; it still works after the stream is closed.
         return outStream.ToArray();
      }
   }

   /// <summary>
   /// Reads the entry named data written by Zip(string). If the archive has no such entry, GetEntry
   /// returns null and Open then throws.
   /// </summary>
   public static string Unzip(byte[] bytes) {
      using (var inStream = new MemoryStream(bytes)) {
         using (var a = new ZipArchive(inStream, ZipArchiveMode.Read, false))
         using (var s = a.GetEntry("data").Open())
         using (var reader = new StreamReader(s)) {
            return reader.ReadToEnd();
         }
      }
   }

   /// <summary>
   /// Uses the same archive layout as Unzip(byte[]), but passes the entry reader to read so the
   /// caller can parse the stream directly instead of building one string.
   /// </summary>
   public static T Unzip<T>(byte[] bytes, Func<StreamReader, T> read) {
      using (var inStream = new MemoryStream(bytes)) {
         using (var a = new ZipArchive(inStream, ZipArchiveMode.Read, false))
         using (var s = a.GetEntry("data").Open())
         using (var reader = new StreamReader(s)) {
            return read(reader);
         }
      }
   }

   public static string Unzip(string folder, string fileName) => Unzip(Path.Combine(folder, fileName));
   public static string Unzip(string path) {
      path += ".gz";
      using (var fileToDecompressAsStream = new FileInfo(path).OpenRead()) {
         using (var decompressionStream = new GZipStream(fileToDecompressAsStream, CompressionMode.Decompress)) {
            using (var s = new StreamReader(decompressionStream)) {
               return s.ReadToEnd();
            }
         }
      }
   }

   public static byte[] GZipForServer(this string data) {
      var bytes = System.Text.Encoding.UTF8.GetBytes(data);
      using(var stream = new MemoryStream()) {
         using (var zip = new GZipStream(stream, CompressionMode.Compress)) {
            zip.Write(bytes, 0, bytes.Length);
            // Writes one extra byte after the UTF-8 payload inside the compressed stream, so
            // decompressing yields the text followed by that byte.
            zip.WriteByte(125);
         }
         // As with Zip(string), ToArray returns only the written gzip data.
         return stream.ToArray();
      }
   }

   /// <summary>
   /// Decompresses the whole stream and decodes it as UTF-8 without removing anything, so data from
   /// GZipForServer comes back with its extra trailing byte.
   /// </summary>
   public static string UnGZipFromServer(this byte[] data) {
      using(var stream = new MemoryStream(data)){
         using (var zip = new GZipStream(stream, CompressionMode.Decompress)) {
            using(var outStream = new MemoryStream()){
               zip.CopyTo(outStream);
               return System.Text.Encoding.UTF8.GetString(outStream.ToArray());
            }
         }
      }
   }
}
