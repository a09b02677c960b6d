/*
 * The Lumin SDK in the folder that the MLSDK environment variable names: its mldb and mabu tools,
 * its internal certificate where it has an internal folder, and its toolchain's libraries.
 */
using System;
using IO = System.IO;

namespace UnityEditor.Lumin
{
    class SDK
    {
        const string kSDKVariable = "MLSDK";
        const string kMissingSDKError = "Unable to locate the Lumin SDK. Set the MLSDK environment variable to the SDK folder (it is '{0}').";

        [Flags]
        public enum BinaryType
        {
            StaticLibrary = 1,
            SharedLibrary = 2
        }

        public class Tool
        {
            public string Path { get; set; }
        }

        public class InternalParts
        {
            public string CertPath { get; set; }
        }

        public class ToolchainParts
        {
            public string LibraryFolder { get; set; }

            /// <summary>
            /// The shared library lib{name}.so is looked for before the static lib{name}.a, each
            /// only where the type asks for it; null when neither is there.
            /// </summary>
            public string GetPathForLibrary(string name, BinaryType type)
            {
                foreach (var kind in new[] { BinaryType.SharedLibrary, BinaryType.StaticLibrary })
                {
                    var file = IO.Path.Combine(LibraryFolder, "lib" + name + (kind == BinaryType.SharedLibrary ? ".so" : ".a"));
                    if ((type & kind) != 0 && IO.File.Exists(file))
                        return file;
                }
                return null;
            }
        }

        public string Path { get; private set; }
        public Tool Mldb { get; private set; }
        public Tool Mabu { get; private set; }
        public InternalParts Internal { get; private set; }
        public ToolchainParts Toolchain { get; private set; }

        public bool HasInternal
        {
            get { return IO.Directory.Exists(IO.Path.Combine(Path, "internal")); }
        }

        SDK(string path)
        {
            Path = path;
            Mldb = new Tool { Path = IO.Path.Combine(path, "tools", "mldb", "mldb") };
            Mabu = new Tool { Path = IO.Path.Combine(path, "tools", "mabu", "mabu") };
            Internal = new InternalParts { CertPath = IO.Path.Combine(path, "internal", "certs", "internal.cert") };
            Toolchain = new ToolchainParts { LibraryFolder = IO.Path.Combine(path, "tools", "toolchains", "lib") };
        }

        public static SDK Find()
        {
            var path = Environment.GetEnvironmentVariable(kSDKVariable);
            if (string.IsNullOrEmpty(path) || !IO.Directory.Exists(path))
                throw new Exception(string.Format(kMissingSDKError, path));
            return new SDK(IO.Path.GetFullPath(path));
        }
    }
}
