/*
 * Runs a storage redirection session through the shared Program._HLApiClient. Init checks that the
 * image file exists, then opens the redirection and starts IDE-R with that file. It then polls the
 * transferred-byte count once a second and returns null on success or a short error text.
 * RedirectStart either sets the boot source and reboots, or starts a timer that later raises Error
 * and closes the session if traffic has stalled. Close cancels the token that ends both the
 * polling loop and the timer checks.
 */
using System;
using System.IO;
using System.Threading;

namespace welreTix.amt
{
    public class RedirectionController
    {
		private bool? _canStarted;
		private CancellationTokenSource _tokenSource;

		private bool _isStarted;

		public Timer _continueTimer;
		public ulong _bytes;
		public int _period;
		public string _fileName;
		public bool _isReboot;
		public bool _mustReboot = false;

		public event EventHandler Error;
		public event EventHandler Stoped;

		public RedirectionController(string fileName, bool action)
		{
			_fileName = fileName;
			_isReboot = action;
			_tokenSource = new CancellationTokenSource();
			_isStarted = false;
		}

		public string Init()
		{
			if (File.Exists(_fileName))
			{
				Program._HLApiClient.Stoped += Stoped;

				string Flag = Program._HLApiClient.CreateRedirection();
				if (!string.IsNullOrEmpty(Flag))
				{
					return Flag;
				}

				Flag = Program._HLApiClient.StartIder(_fileName);
				if (string.IsNullOrEmpty(Flag))
				{
					ulong oldBytes = 0;
					_period = 0;
					_isStarted = true;

					// _period counts seconds without progress; up to five failed reads (-1) are
					// tolerated, and the next one returns "can't get statistic".
					while (!_tokenSource.Token.IsCancellationRequested && !_tokenSource.IsCancellationRequested && _period < 100)
					{
						if (_tokenSource.Token.WaitHandle.WaitOne(1000))
							break;
						double bytes = Program._HLApiClient.GetStatistics();

						if (bytes == -1 && _period < 5)
						{
							_period++;
						}
						else if (bytes == -1)
						{
							return "can't get statistic";
						}
						else if ((ulong)bytes != oldBytes) 
						{
							_period = 0;
							oldBytes = (ulong)bytes;
						}
						else if (bytes == oldBytes && _period > 10)
						{
							break;
						}
						else
						{
							_period++;
						}
					}

					if (!_tokenSource.Token.IsCancellationRequested && !_tokenSource.IsCancellationRequested)
					{
						if (_period == 5)
						{
							return "cant receive statistic";
						}
						else
						{
							// A transfer that never reported any bytes counts as a failed
							// connection.
							if (oldBytes == 0)
								return "connection failed";
							else
								return null;
						}
					}
					else
						return "";
				}
				return "file ex";
			}
			return "not found";
		}

		public string RedirectStart()
		{
			if (_isReboot)
			{
				string flag = Program._HLApiClient.SetBoot();

				if (string.IsNullOrEmpty(flag))
				{
					Program._HLApiClient.Reboot();
					_mustReboot = true;
					return null;
				}
				else
					return flag;
			}
			else
			{
				// The first check runs after one minute, then every ten minutes.
				_continueTimer = new Timer(ContinueTimerCheck, null, 60000, 600000);
				return null;
			}
		}

		void ContinueTimerCheck(object state)
		{
			if (_tokenSource.IsCancellationRequested)
			{
				_continueTimer.Dispose();
				return;
			}
			else if (_period > 100)
			{
				double bytes = Program._HLApiClient.GetStatistics();
				if (bytes == -1)
				{
					Error?.Invoke("exNotFound", null);
					Close();
				}
				else if (_bytes == (ulong)bytes)
				{
					Error?.Invoke("waitingexNotFound", null);
					Close();
				}
				else _continueTimer.Dispose();
			}
			else _period++;
		}

		public string Close()
		{
			// Cancelling first stops Init's polling loop and any later timer check.
			_tokenSource.Cancel();

			if (_isStarted)
			{
				_continueTimer?.Dispose();
				return Program._HLApiClient.Close(_isReboot);
			}
			else return Program._HLApiClient.Close(_isReboot);
		}
	}
}
