/*
 * Provides an empty disposable type; Dispose runs the standard pattern with nothing to release,
 * and Utils keeps one static instance of it.
 */
using System;
using Logger.LoggerClient;
using CMC;
using STM.Enums;
using STM.Objects;
using STM.Events;

namespace STM
{
	internal class Utilities : IDisposable
	{		
		#region Resource Consumption

		public Utilities()
		{
		}
		#region IDisposable member
		/// <summary>
		/// <para>Dispose managed and unmanaged resources allocated.</para>
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}		

		#endregion

		#endregion
		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
