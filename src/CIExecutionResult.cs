/*
 * Carries one progress snapshot to a poller: the entry states, the current result XML compressed
 * as UTF-8 bytes, and the execution id. It also carries a SHA-256 hash over them that pollers send
 * back to detect unchanged snapshots.
 */
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using Tricentis.Common;

namespace TOSCAContinuousIntegration.TOSCACIExecution
{
  [System.Serializable]
  [DataContract]
  public class CIExecutionResult : CIExecutionInfo
  {
    /// <summary>
    /// Set only through the Hash setter, as when deserialized; a locally built result recomputes
    /// the hash on every read.
    /// </summary>
    private volatile byte[] hash;

    public CIExecutionResult(ExecutionEntryInfo[] executionEntryInfos, string currentResult, System.Guid id)
    {
      this.ExecutionEntryInfos = executionEntryInfos;

      // A null result stays null, and CurrentResult then returns null.
      if (currentResult != null)
      {
        var bytesOfCurrentResult = Encoding.UTF8.GetBytes(currentResult);
        CurrentResultZipped = CompressionUtils.Compress(bytesOfCurrentResult);
      }
      else
      {
        CurrentResultZipped = null;
      }

      Id = id;
    }

    public CIExecutionResult()
    {
    }

    [DataMember] public ExecutionEntryInfo[] ExecutionEntryInfos { get; set; }

    [DataMember] public byte[] CurrentResultZipped { get; set; }

    [DataMember] public System.Guid Id { get; set; }

    /// <summary>
    /// Decompresses and decodes on every read; nothing is cached.
    /// </summary>
    public string CurrentResult
    {
      get
      {
        if (CurrentResultZipped == null)
        {
          return null;
        }

        var currentResultBytes = CompressionUtils.Decompress(CurrentResultZipped);
        return Encoding.UTF8.GetString(currentResultBytes);
      }
    }

    /// <summary>
    /// Hash input order is the compressed result, then each entry in array order, then the id text.
    /// With no entries, only the compressed result counts, so the id is left out.
    /// </summary>
    public byte[] ToHashable()
    {
      if (this.ExecutionEntryInfos == null)
      {
        return ExecutionEntryInfo.ToHashable(CurrentResultZipped);
      }

      byte[][] hashables = new byte[][]
      {
        ExecutionEntryInfo.ToHashable(CurrentResultZipped)
      };

      hashables = hashables
        .Concat(this.ExecutionEntryInfos.Select(info => info.ToHashable()))
        .Concat(new byte[][] { ExecutionEntryInfo.ToHashable(Id.ToString()) })
        .ToArray();

      return ConcatAll(hashables);
    }

    private byte[] ConcatAll(byte[][] arrays)
    {
      System.Collections.Generic.IEnumerable<byte> all = new byte[0];
      foreach (byte[] array in arrays)
      {
        all = all.Concat(array);
      }
      return all.ToArray();
    }

    [DataMember]
    public byte[] Hash
    {
      get
      {
        if (hash != null)
        {
          return hash;
        }

        using (var sha256 = new SHA256CryptoServiceProvider())
        {
          return sha256.ComputeHash(ToHashable());
        }
      }
      set
      {
        hash = value;
      }
    }
  }
}
