/*
 * Serializable data-contract snapshot of one execution entry, holding its unique id, name,
 * finished flag and result, plus a byte form of those fields for hashing.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace TOSCAContinuousIntegration.TOSCACIExecution
{
    [Serializable]
    [DataContract]
    public class ExecutionEntryInfo
    {
        [DataMember]
        public string UniqueId { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public bool Finished { get; set; }
        [DataMember]
        public ExecutionEntryResult Result { get; set; }

        public ExecutionEntryInfo(string uniqueId, string name, bool finished, ExecutionEntryResult result)
        {
            this.UniqueId = uniqueId;
            this.Name = name;
            this.Finished = finished;
            this.Result = result;
        }

        public ExecutionEntryInfo()
        { }

        internal static byte[] ToHashable(string s)
        {
            if (s == null)
                return new byte[0];
            return Encoding.UTF8.GetBytes(s);
        }

        /// <summary>
        /// Returns the given array itself, or an empty array for null.
        /// </summary>
        internal static byte[] ToHashable(byte[] bytes)
        {
            if (bytes == null)
                return new byte[0];
            return bytes;
        }

        /// <summary>
        /// Concatenates, with no separators, the UTF-8 bytes of UniqueId, Name and the string forms
        /// of Finished and Result, where a null string adds nothing. For example, Finished true
        /// contributes the four bytes of "True".
        /// </summary>
        public byte[] ToHashable()
        {
            return ToHashable(this.UniqueId).Concat(ToHashable(this.Name)).Concat(ToHashable(this.Finished.ToString())).Concat(ToHashable(this.Result.ToString())).ToArray();
        }        
    }
}
