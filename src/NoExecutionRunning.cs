/*
 * Memberless data-contract CIExecutionInfo subtype, whose type alone is the message.
 */
using System;
using System.Runtime.Serialization;

namespace TOSCAContinuousIntegration.TOSCACIExecution
{
	[Serializable]
	[DataContract]
	public class NoExecutionRunning : CIExecutionInfo
	{
		public NoExecutionRunning()
		{ }
	}
}
