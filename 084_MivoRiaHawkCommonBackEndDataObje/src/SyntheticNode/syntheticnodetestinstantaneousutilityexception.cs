/*
 * Exception for synthetic node test utility failures that can carry a partition report server
 * error type, which only the two-argument error type constructor sets.
 */
using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{

   [Serializable]
   public class SyntheticNodeTestInstantaneousUtilityException : Exception
   {
      public SyntheticNodeTestInstantaneousUtilityException()
      {
      }

      public SyntheticNodeTestInstantaneousUtilityException(string msg) : base(msg)
      {
      }
   public SyntheticNodeTestInstantaneousUtilityException(PartitionReportServerErrorType errorType,string msg) : base(msg)
   {
      this.ErrorType = errorType;
   }
   /// <summary>
   /// Nullable, so exceptions from the other three constructors have no error type unless it is set
   /// later through the public setter.
   /// </summary>
   public PartitionReportServerErrorType? ErrorType { get; set; }

   public SyntheticNodeTestInstantaneousUtilityException(string msg, Exception innerEx) : base(msg,innerEx)
      {
      }
   }
}
