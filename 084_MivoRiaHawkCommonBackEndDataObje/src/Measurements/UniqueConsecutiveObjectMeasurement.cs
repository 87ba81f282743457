using System;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements;

/// <summary>
/// Counts runs: a value adds one only when it differs from the one before it. With A A B A, the
/// count is 3.
/// </summary>
public class UniqueConsecutiveObjectMeasurement : Measurement
   {
   #region Instance Fields

   private object _lastObject;

   #endregion

   #region Public Methods

   //! [Aggregate]

   public void Aggregate(object obj)
      {
      // Ignore the null objects.
      if (null == obj)
         return;

      /* Count the number of consecutive objects.
         Aggregating the consecutive objects simply counts each object that is not equal to the previous one. */
      if (true != _lastObject?.Equals(obj))
         {
         // The count is advanced by the base Aggregate; the last object is remembered only when a
         // run changes.
         base.Aggregate(1);
         _lastObject = obj;
         }
      }
   #endregion
   } //! [UniqueConsecutiveObjectMeasurement]
