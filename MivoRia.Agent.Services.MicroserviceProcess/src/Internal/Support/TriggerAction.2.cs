#nullable enable

using System;
using System.Threading;

using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Support;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Support
{

	/// <summary>
	///  Triggers an event <c>Triggered</c> action based on a nearly arbitrary counter of two conditions:
	///  <code>
	///  thresholdInterval - The event will not fire if this time limit is exceeded. The count is purged before the next checks and a new WaitTimeout countdown will begin.
	///  thresholdValue    - The event will fire on the first IncrementValue call that sees a tracked count at or beyond the threshold. Happens only once for the interval life.
	///                      The value will be reset to 0 when this event fires.
	///  </code>
	///  Resets count and stops waiting if Reset() is called or the interval elapses.
	/// </summary>
	internal class TriggerAction
				 :
				 ITriggerAction, IDisposable
				 {
		/// <summary>
		/// Created once per counting interval on the first increment and cancelled when the
		/// interval expires; Reset disposes it and sets it to null.
		/// </summary>
		private   volatile CancellationTokenSource?                         _thresholdTimeoutSource;
		private            CancellationTokenRegistration                    _thresholdTimeoutCallbackRegistration;
		private            int                                              _eventFiredCount           ;
		private            int                                              _thresholdTimoutTokenCreatedCount;
		private readonly   ulong                                            _thresholdValue            ;
		private            long                                             _trackedValue              ;

		protected      ICancellationToken                 CancellationToken {get;}
		protected      Milliseconds                       ThresholdInterval {get;}

		protected      bool                               IsCancelled => CancellationToken.Token.IsCancellationRequested;

		public         event    EventHandler<TriggerActionEventArgs>? Triggered;

		public TriggerAction( ICancellationToken     cancellationToken
							, ulong                thresholdValue
							, Milliseconds         thresholdInterval
							, object?              contextObject = null
							)
		{
			 if ( thresholdValue == 0 )     throw new ArgumentOutOfRangeException( "thresholdValue"    );
			 if (    thresholdInterval == Milliseconds.Invalid
			      || thresholdInterval <= Milliseconds.MinValue )
			    throw new ArgumentOutOfRangeException( "thresholdInterval" );

			 CancellationToken  =  cancellationToken ?? throw new ArgumentNullException( "cancellationToken" );
			 _thresholdValue    =  thresholdValue;
			 ThresholdInterval  =  thresholdInterval;
			 ContextObject      =  contextObject;
		 }

		public ulong CurrentValue => (ulong) Interlocked.Read( ref _trackedValue );

		public object? ContextObject {get;}

		public void IncrementValue()
		 {
			if ( IsCancelled ) return;
			
			if ( _eventFiredCount == 0 )
			 {
			    // The plain read skips the Interlocked call once a source exists. The increment
			    // then lets only one of several racing callers create the timeout source.
			    if (    _thresholdTimoutTokenCreatedCount == 0
				     && Interlocked.Increment( ref _thresholdTimoutTokenCreatedCount ) == 1
				   )
			     {
		    	    // The constructor rejects Invalid and MinValue intervals, so this cast
		    	    // receives only the values that passed that check.
		    	    _thresholdTimeoutSource = new CancellationTokenSource( (int) ThresholdInterval ); //NOTE: Cannot ever be negative
			        _thresholdTimeoutCallbackRegistration = _thresholdTimeoutSource.Token.Register( thresholdTimeoutSourceObj_ => OnCancelled( (CancellationTokenSource)thresholdTimeoutSourceObj_! ), _thresholdTimeoutSource );
			     }
				     
				// With a threshold of 3, the third increment inside the interval fires once.
				// _eventFiredCount then blocks further firing until Reset clears it.
				if ( (ulong) Interlocked.Increment( ref _trackedValue ) >= _thresholdValue )
				    if ( Interlocked.Increment( ref _eventFiredCount ) == 1 )
				       {
					    OnTriggered();
				       }
			 }
		 }


		//
		// Reset and protected methods
		//
		public void Reset()
		 {
			// The registration is disposed before the counters reset, so a later interval creates
			// a fresh source instead of reusing a cancelled one.
			DisposeManagedState();
			 
			Interlocked.Exchange( ref _trackedValue                , 0L );
			Interlocked.Exchange( ref _thresholdTimoutTokenCreatedCount  , 0 );
			Interlocked.Exchange( ref _eventFiredCount             , 0 );
		 }

		protected virtual void OnCancelled( CancellationTokenSource thresholdTimeoutSource )
		 {
			// Once the outer token is cancelled, an expiring interval changes nothing and the
			// counters are left as they are.
			if ( IsCancelled ) return;
			
			Reset(); // NOTE: Ensures resources can be cleaned up
			// NOTE: This also yields no events if the timeout is shorter than the expected count can be reached
		 }
		
		protected virtual void OnTriggered()
		 {
		    if ( IsCancelled ) return;

			// The count is captured before Reset zeroes it, so handlers receive the value that
			// reached the threshold.
			ulong currentValue = CurrentValue;
			Reset();
			Triggered?.Invoke( this, new TriggerActionEventArgs( currentValue ) );
		 }

		#region IDisposable Support
		private bool disposedValue = false; // To detect redundant calls

		public void Dispose()
		{
			Dispose( true );
		}

		/// <summary>
		/// Only the managed timeout source and registration are released. A second call does
		/// nothing.
		/// </summary>
		protected virtual void Dispose( bool disposing )
		{
			if ( !disposedValue )
			 {
			    if ( disposing )
			     {
				    Reset();
				 }

				// No Dispose for unmanaged state.

				disposedValue = true;
			 }
		 }
		
		protected virtual void DisposeManagedState()
		 {
			_thresholdTimeoutCallbackRegistration.Dispose();

			_thresholdTimeoutSource?.Dispose();
			_thresholdTimeoutSource = null;
		 }
		#endregion

     }
}
