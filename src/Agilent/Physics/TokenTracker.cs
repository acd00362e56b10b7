using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Agilent.Physics
{
	/// <summary>
	/// Disposable object that is returned by the tracker to the client
	/// </summary>
	sealed class Token : IDisposable
	{
		private StackTrace m_StackTrace;
		private readonly Guid m_Guid;
		private bool m_disposed = false;

		/// <summary>
		/// Construct an wrapper for the token guid and stack trace
		/// </summary>
		public Token()
			: this(null)
		{

		}

		/// <summary>
		/// Construct an wrapper for the token guid and stack trace
		/// </summary>
		public Token(StackTrace stackTrace)
		{
			m_StackTrace = stackTrace;
			m_Guid = Guid.NewGuid();
		}

		/// <summary>
		/// Get the guid for this token.
		/// </summary>
		public Guid Guid
		{
			get { return m_Guid; }
		}

		/// <summary>
		/// Get the stack trace for this token.
		/// </summary>
		public StackTrace StackTrace
		{
			get { return m_StackTrace; }
		}
		
		/// <summary>
		/// Will emit when this token has been disposed by the consumer
		/// </summary>
		public event EventHandler Released; 

		/// <summary>
		/// Destroy this instance.
		/// </summary>
		/// <remarks>
		/// Clients can call Destroy instead of handling IDisposable to explicitly destroy this token.   All subscribers to the Released event
		/// are removed first, so the event is not raised.
		/// </remarks>
		public void Destroy()
		{
			// With subscribers cleared, the tracker's ReleaseToken is not called. The entry stays
			// counted until the token is collected and pruned.
			Released = null;
			Dispose();
		}

		public void Dispose()
		{
			// Dispose can run repeatedly; Released is raised at most once.
			if (!m_disposed)
			{
				EventHandler release = Released;

				if (release != null)
				{
					release(this, null);
				}

				m_StackTrace = null;

				m_disposed = true;
			}
		}
	}


	/// <summary>
	/// Utility for tracking disposable tokens
	/// </summary>
	/// <remarks>
	/// TokenTracker is an implementation of IDisposable that tracks the tokens handed out to its clients.   It is useful when a method call
	/// is wrapped with a set of IDisposable tokens handed out to the caller and the method call must wait until all tokens are returned.
	/// 
	/// When TokenTracker is disposed, it will destroy all outstanding tokens.   Tokens are held through weak references, so tokens that
	/// have been garbage collected are no longer counted as outstanding.
	/// </remarks>
	public class TokenTracker:IDisposable
	{
		/// <summary>
		/// Weak references let a token the client drops undisposed be collected. Its entry is
		/// removed when RemoveDeadEntries runs in GetToken or TokensOutstanding.
		/// </summary>
		private IDictionary<Guid, WeakReference> m_OutstandingTokens;

		private bool m_Disposed;

		/// <summary>
		/// Construct an instance of a TokenTracker
		/// </summary>
		public TokenTracker()
			: this(false)
		{

		}

		/// <summary>
		/// Construct an instance of a TokenTracker
		/// </summary>
		public TokenTracker(bool concurrent)
		{
			// Pass true when tokens are requested or released from several threads.
			if (concurrent)
			{
				m_OutstandingTokens = new System.Collections.Concurrent.ConcurrentDictionary<Guid, WeakReference>();
			}
			else
			{
				m_OutstandingTokens = new Dictionary<Guid, WeakReference>();
			}

			m_Disposed = false;
		}

		/// <summary>
		/// Query to see if there are any outstanding tokens
		/// </summary>
		public bool TokensOutstanding
		{
			// Collected tokens are pruned first, so they do not count. This must not be called
			// after Dispose, because the dictionary is null then.
			get
			{
				RemoveDeadEntries();
				return m_OutstandingTokens.Count != 0;
			}
		}

		/// <summary>
		/// Releases a previously-requested token
		/// </summary>
		/// <remarks>
		/// This event handler is wired to the token's Released event.  When the token is disposed by the client, this handler will remove the
		/// token guid from the list of outstanding tokens.
		/// </remarks>
		private void ReleaseToken(object sender, EventArgs args)
		{
			Token token = (Token) sender;
			
			m_OutstandingTokens.Remove(token.Guid);
		}

		/// <summary>
		/// Request that a token be taken against this tracker
		/// </summary>
		public IDisposable GetToken()
		{
			RemoveDeadEntries();

            Token token = new Token(null);
			m_OutstandingTokens.Add(token.Guid, new WeakReference(token));

			// Disposing the token raises Released, which removes its entry by Guid.
			token.Released += new EventHandler(ReleaseToken);

			return token;
		}

		/// <summary>
		/// Get the stack trace if in DEBUG mode, null otherwise
		/// </summary>
		[Conditional("DEBUG")]
		private static void GetStackTrace(ref StackTrace trace)
		{
			trace = new StackTrace(true);
		}

		/// <summary>
		/// Remove dead tokens from the list of outstanding tokens.
		/// </summary>
		private void RemoveDeadEntries()
		{
			// Find all of the dead entries
			IEnumerable<Guid> deadentries = from entry in m_OutstandingTokens
									 where !entry.Value.IsAlive
									 select entry.Key;

			// Create a copy to avoid modifying the collection
			List<Guid> guids = new List<Guid>();
			// The keys are copied so removal does not change the dictionary while it is being
			// enumerated.
			foreach (Guid g in deadentries)
			{
				guids.Add(g);
			}

			// Remove all of the dead token guids
			foreach (Guid guid in guids)
			{
				m_OutstandingTokens.Remove(guid);
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void	Dispose(bool disposing)
		{
			if (!m_Disposed)
			{
				// The finalizer path skips the tokens, because they may already be finalized.
				if (disposing)
				{
					// Destroy the outstanding tokens
					foreach (Token token in from weakref in m_OutstandingTokens.Values
											where weakref.IsAlive && weakref.Target is Token
											select (Token) weakref.Target)
					{
						token.Destroy();
					}

					// Remove all of the outstanding tokens from this collection
					m_OutstandingTokens.Clear();
					m_OutstandingTokens = null;
				}

				m_Disposed = true;
			}
		}
		~TokenTracker()
		{
			Dispose(false);
		}
	}
}
