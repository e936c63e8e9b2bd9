/*
 * Holds a Protocol Buffers file descriptor in a private static field and exposes it through a
 * read-only static property.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace FenleNoSrv.Protos {

    public static partial class FenleNoReflection {
      #region Descriptor
      private static pbr::FileDescriptor descriptor;
      /// <summary>
      /// Returns the stored field directly, without copying or computing anything.
      /// </summary>
      public static pbr::FileDescriptor Descriptor {
        get { return descriptor; }
      }
      #endregion
    }
}

#endregion Designer generated code
