using System;
using System.Text.RegularExpressions;
using System.Threading;
using sydeTix.GISEvents;
using sydeTix.GISUtil;
using sydeTix.Logger;
using sydeTix.TroubleshootLogger;

namespace sydeTix.GISTasks
{
	/// <summary>
	/// Reads the gateway's captcha replies and turns them into state machine events; polling pauses
	/// run on the calling thread.
	/// </summary>
	internal class GISCaptchaCommTask
	{
		/// <summary>
		/// Poll replies carry the server's retry count, which is compared against this.
		/// </summary>
		private const int MAXRETRYCOUNT = 15;
		private const int CAPTCHAPOLLDELAY = 2;

		private bool _isCaptchaSuccessful = false;
		private readonly AppLog _log = new AppLog("", true);
		private readonly ITroubleShootLog _troubleShootLog = new TroubleshootLog();
		
		/// <summary>
		/// Holds a reference to StateMachine so that we can initiate Post-login notificaiton
		/// </summary>
		private IGisTask _stateMachineTask;

		/// <summary>
		/// The _isAlive flag is set when the task is created and stays true so long as it is valid
		/// A task where _isAlive=false is dead and does not have any capabilities, in particular
		/// it can not call the GisTask interace in response to asynchronous callbacks.
		/// The _isAlive flag is read and written by the current thread of a task and the ProcessBuffer thread.
		/// IMPORTANT: As such, it MUST be volatile, so that any changes it makes is visible to by 
		/// all threads ASAP.  The compiler will generate memory barrier(s) where acecssesor exist.
		/// This only guarentees alignment and such - ASAP is the best we can do 
		/// </summary>
		private volatile bool _isAlive;

		public GISCaptchaCommTask(IGisTask task)
		{
			_stateMachineTask = task;
			_isAlive = true;
			// -1 marks that no gateway response has been recorded yet.
			GisResponseCode = -1;
		}
		
		/// <summary>
		/// State machine calls this after captcha success is reported from the appbrowser
		/// </summary>
		public bool IsCaptchaSuccessful
		{
			get { return _isCaptchaSuccessful; }

			set { _isCaptchaSuccessful = value; }
		}

		public bool IsLive
		{
			get { return _isAlive; }
			set { _isAlive = value; }
		}
		private enum MessageType
		{
			InitialRedirect = 100,
			ProxyNotification = 110,
			AuthenticationReply = 120,
			LogoffNotification = 130,
			AuthenticationPollReply = 140,
			AbortLoginResponse = 150,
		};

		
		/// <summary>
		/// Response codes returned by the gis server
		/// </summary>
		private enum ResponseCode
		{
			NoError = 0,
			LoginSuccess = 50,
			LoginFailed = 100,
			AuthenticationServerError = 102,
			NetworkAdministartorError = 105,
			LogoffSuccess = 150,
			LoginAborted = 151,
			ProxyDetected = 200,
			AuthenticationPending = 201,
			AccessGatewayInternalError = 255
		};
		
		
		/// <summary>
		/// Captures the response code from GIS server when a
		/// easyLogin request fails and is available for reading
		/// incase any other easyLogin protocol is going to be
		/// attempted
		/// </summary>
		public static int GisResponseCode
		{
			get;
			set;
		}
		
		/// <summary>
		/// Tries processing the http buffer for an easy login message
		/// </summary>
		/// <param name="buffer">A single http buffer that contains easy login message</param>
		/// <returns>true if the message is successfully parsed as a easy login message;
		/// false otherwise</returns>
		public bool ProcessMessage(string buffer, GISMessage gisMessage)
		{
			// Only authentication and poll replies can carry a captcha, and once success is
			// recorded, later captcha buffers are ignored.
			if (gisMessage is GISAuthReplyMessage || gisMessage is GISAuthPollReplyMessage)
			{ 
				GISCaptchaMessageParser captchaParser = new GISCaptchaMessageParser();
				GISMessage gisCaptchaMessage;
				// The parser is used both to detect a captcha and, in ProcessCaptchaHttpBuffer, to
				// parse it; a captcha that is detected but fails to parse is reported as a
				// protocol error.
				if (captchaParser.IsCaptchaAvailable(buffer) && !IsCaptchaSuccessful)
				{
					if (ProcessCaptchaHttpBuffer(buffer, out gisCaptchaMessage))
					{
						ProcessCaptchaMessage(gisCaptchaMessage, gisMessage);
						return true;
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// Try to identify the type of captcha message and
		/// invoke appropriate processing for its type
		/// </summary>
		/// <param name="buffer">Received Captcha message to be processed</param>
		/// <returns>true if the message is one of the captcha messages; false otherwise</returns>
		private bool ProcessCaptchaHttpBuffer(string buffer, out GISMessage message)
		{
			GISCaptchaMessageParser parser = new GISCaptchaMessageParser();
			
			bool successful = parser.ParseCaptcha(buffer, out message);
			if (!successful)
			{
				ReportProtocolError();
			}
			return successful;
		}
		
		/// <summary>
		/// Process a captcha message received and invoke the appropriate
		/// method to process this message
		/// </summary>
		/// <param name="captchaMessage">Received Captcha message to be processed</param>
		private void ProcessCaptchaMessage(GISMessage captchaMessage, GISMessage gisMessage)
		{
			if (captchaMessage == null)
			{
				ReportProtocolError();
				return;
			}
			else if (captchaMessage is GISCaptchaReply)
			{
				// The outer message is cast to match the captcha type; the handlers read URLs from
				// it.
				ProcessCaptchaReplyMessage(captchaMessage as GISCaptchaReply, gisMessage as GISAuthReplyMessage);
			}
			else if (captchaMessage is GISCaptchaPollReply)
			{
				ProcessCaptchaPollReplyMessage(captchaMessage as GISCaptchaPollReply, gisMessage as GISAuthPollReplyMessage);
			}
			else
			{
				Logic.Assert(false, "Unhandled Captcha message" );
			}
		}
		
		/// <summary>
		/// Processes a captcha succes/failed message sent by the
		/// server after a captcha 
		/// </summary>
		/// <param name="msg">A parsed Captcha Poll Reply message</param>
		public void ProcessCaptchaPollReplyMessage(GISCaptchaPollReply msg, GISAuthPollReplyMessage pollMsg)
		{
			const string proc = "ProcessCaptchaPollReplyMessage";
			ExpectMessageType(proc, MessageType.AuthenticationPollReply, msg.MessageType);
			ResponseCode code = (ResponseCode)msg.ResponseCode;
			
			switch (code)
			{
				case ResponseCode.LoginSuccess:
                	{
						// Internet access is available report a positive 
                		NotifyStateMachine(new CaptchaAuthStatusNotificationEvent(GisAuthStatusNotificationEvent.Status.Success, pollMsg.LogOffURL));
               		break;
                	}
					
                	case ResponseCode.LoginFailed:
                	{
                		// Failure uses >= while pending below uses >, so with a limit of 15, a
                		// failed attempt at retry 15 ends in failure, while pending ends only at
                		// retry 16.
                		if (msg.Retry >= GISCaptchaCommTask.MAXRETRYCOUNT)
                		{
                			_log.Info("GisCaptchCommTask: Captcha failed! {0} retry attempts exceeded", GISCaptchaCommTask.MAXRETRYCOUNT);
                			NotifyStateMachine(new CaptchaAuthStatusNotificationEvent(GisAuthStatusNotificationEvent.Status.Failure, pollMsg.LogOffURL));
                		}
                		else
            			{
                			_log.Info("GisCaptchCommTask: Captcha retry, current attempt= {0} of {1} max attempts", msg.Retry, GISCaptchaCommTask.MAXRETRYCOUNT);
                			// Blocks this thread for the poll delay before the wait event triggers
                			// the next poll, which limits polling to about one request every 2
                			// seconds.
                			GCDelay(GISCaptchaCommTask.CAPTCHAPOLLDELAY);
							NotifyStateMachine(new CaptchaAuthStatusWaitNotificationEvent(GisAuthStatusNotificationEvent.Status.CaptchaWait, pollMsg.LogOffURL, pollMsg.LoginResultsURL));
            			}
                		break;
                	}
					
                	case ResponseCode.AuthenticationPending:
                	{
                		if (msg.Retry > GISCaptchaCommTask.MAXRETRYCOUNT)
                		{
                			// MaxRetry is a separate status, so the state machine can report it as
                			// distinct from a rejected captcha.
                			NotifyStateMachine(new CaptchaAuthStatusNotificationEvent(GisAuthStatusNotificationEvent.Status.CaptchaMaxRetry, pollMsg.LogOffURL));
                		}
                		else
                		{
                			GCDelay(GISCaptchaCommTask.CAPTCHAPOLLDELAY);
							NotifyStateMachine(new CaptchaAuthStatusWaitNotificationEvent(GisAuthStatusNotificationEvent.Status.CaptchaWait, pollMsg.LogOffURL, pollMsg.LoginResultsURL));
                		}
                		break;
                	}
					
					case ResponseCode.AuthenticationServerError:
					case ResponseCode.AccessGatewayInternalError:
                	{
                		ReportGisFailure(proc, code);
                		break;
                	}
			
					default:
						ReportUnexpectedResponseCode(proc, msg.ResponseCode);
						break;
			}
			// Recorded for every code, including unexpected ones, after the event is posted.
			GisResponseCode = msg.ResponseCode;
        }
		
		/// <summary>
		/// Processes a captive portal message requiring the easyLogin agent
		/// to launch a web browser for further interaction with the user
		/// </summary>
		/// <param name="msg">A parsed Captcha Reply message</param>
        public void ProcessCaptchaReplyMessage(GISCaptchaReply msg, GISAuthReplyMessage authMsg)
        {
			const string proc = "ProcessCaptchaReplyMessage";
			ExpectMessageType(proc, MessageType.AuthenticationReply, msg.MessageType);
			ResponseCode code = (ResponseCode)msg.ResponseCode;
			
			switch (code)
			{
				case ResponseCode.LoginSuccess:
                	{
                		NotifyStateMachine(new CaptchaAuthStatusNotificationEvent(GisAuthStatusNotificationEvent.Status.Success,authMsg.LogoffURL));
                		break;
                	}
					
                	case ResponseCode.LoginFailed:
                	{
                		NotifyStateMachine(new CaptchaAuthStatusNotificationEvent(GisAuthStatusNotificationEvent.Status.Failure, authMsg.LogoffURL));
                		break;
                	}
					
					case ResponseCode.AuthenticationPending:
                	{
                		// Pending in the first reply means the captcha page still has to be shown,
                		// so the redirect URL is forwarded for the launch.
                		NotifyStateMachine(new CaptchaAuthStatusLaunchNotificationEvent(GisAuthStatusNotificationEvent.Status.CaptchaLaunch,
                		                                                                authMsg.LogoffURL, authMsg.LoginResultsURL, authMsg.RedirectionURL));
                		break;
                	}
					
					case ResponseCode.AuthenticationServerError:
					case ResponseCode.AccessGatewayInternalError:
                	{
                		ReportGisFailure(proc, code);
                		break;
                	}
					
					default:
						ReportUnexpectedResponseCode(proc, msg.ResponseCode);
						break;
			}
			// The reply is escaped before logging because the troubleshoot logger treats its text
			// as a format string.
			_troubleShootLog.TroubleshootInfo("GIS_HTTP_POST_RESPONSE", MakeStringFormatable(msg.ToString()));
			GisResponseCode = msg.ResponseCode;
        }
		
		private void GCDelay(int secconds)
		{
			if (secconds > 0)
			{
				// Sleeps on the caller's thread; zero or negative seconds return at once.
				System.Threading.Thread.Sleep(1000 * secconds);
			}
		}
		
		private string MakeStringFormatable(string inputStr)
		{
			string formatStr = inputStr.Replace("\t", "");
			// Only the first newline-space pair is removed, because the count passed to Replace is
			// 1.
			Regex r = new Regex("\n ", RegexOptions.IgnoreCase);
			formatStr = r.Replace(formatStr, "", 1);
			// Braces are doubled so that message text cannot be read as format placeholders, for
			// example "{x}" is logged as "{{x}}".
			formatStr = formatStr.Replace("{", "{{");
			formatStr = formatStr.Replace("}", "}}");
			return formatStr;
		}
		
		private void ExpectMessageType(string proc, MessageType expected, int actual)
		{
			// Only warns about a mismatch; processing continues with the response code either way.
			Logic.Warning((int)expected == actual, "GisCommTask: {0}: Unexpected MessageType={1}: Expected {2}={3}", proc, actual, expected.ToString(), (int)expected);
		}
		
		private void ReportGisFailure(string proc, ResponseCode code)
		{
			_log.Info("GisCommTask: {0}: GisError={1}({2})", proc, code, (int)code);
			// Reporting GIS failure
			GisAuthStatusNotificationEvent evt = new GisAuthStatusNotificationEvent(GisAuthStatusNotificationEvent.Status.Failure, null, "");
			NotifyStateMachine(evt);
		}
		
		private void ReportUnexpectedResponseCode(string proc, int code)
		{
			Logic.Warning(false, "GisCommTask: {0}: UnexpectedResponseCode={1})", proc, code);
			ReportProtocolError();
		}
		
		private void ReportProtocolError()
		{
			// Reporting POST failure
			Logic.Warning(false, "******************** GIS Protocol Error" );
			// sending Authentication Failed message
			GisAuthStatusNotificationEvent evt = new GisAuthStatusNotificationEvent(GisAuthStatusNotificationEvent.Status.Failure, null, "");
			NotifyStateMachine(evt);
		}
		
		private void ReportHttpFailure(string reason)
		{
			Logic.Warning(false, "******************** GIS HTTP Failure" );
			GisHttpErrorNotificationEvent evt = new GisHttpErrorNotificationEvent(reason);
			NotifyStateMachine(evt);
		}
		
		private void NotifyStateMachine(GisAbstractNotificationEvent evt)
		{
			// Once the task is marked dead, replies still being parsed on other threads post
			// nothing.
			if (_isAlive)
			{		
				_stateMachineTask.PostEvent(evt);
			}
		}
	}
}
