using sydeTix.Logger;
using sydeTix.ClientDefinitions;
using static sydeTix.EngineDefinitions.DialInfo;
using sydeTix.galroLor;
using sydeTix.EPcmdHelper;

namespace sydeTix.Dial
{
    /// <summary>
    /// Receives native connection and session-record callbacks from the dial library and
    /// republishes connection changes on the bus and to managed subscribers.
    /// </summary>
    public class CallbackHandler
{
private AppLog _log = new AppLog("", true);
private DialInterop.ConnectionCallback _connectionStatusDelegate;
private DialInterop.SQMCallback _sqmDelegate;
public delegate void DialConnStatusChangedEventHandler(ConnectionCallbackData cbData);
public event DialConnStatusChangedEventHandler DialConnStatusChanged;
public void Initialize()
{
// The delegates are kept in fields so the garbage collector cannot reclaim them while native code
// still holds the function pointers; passing fresh delegates to SetCallback would leave dangling
// callbacks.
_connectionStatusDelegate = new DialInterop.ConnectionCallback(ConnectionStatusCallback);
_sqmDelegate = new DialInterop.SQMCallback(SQMStatusCallback);
// Must run after InitializeLib and before any Connect call, or early status changes arrive with no
// callback registered.
DialInterop.SetCallback(_connectionStatusDelegate, _sqmDelegate);
}
protected void OnDialConnStatusChanged(ConnectionCallbackData cbData)
{
// Invokes the delegates.
if (DialConnStatusChanged != null)
{
DialConnStatusChanged(cbData);
}
}
private void ConnectionStatusCallback(ConnectionCallbackData cbData)
{
_log.Info("ConnectionStatusCallback: Connection state {0}, ActType {1}",
                    cbData.state.ToString(), cbData.actType.ToString());
// Bus messages are sent only when no user is logged in; with a logged-in user the event below is
// the only notification.
if (string.IsNullOrEmpty(CurrentUserUtils.GetCurrentLoggedInUsername()))
{
string cmdOut;
switch (cbData.actType)
{
case ActType.ON_ERROR:
// Error 691 is the authentication failure code, which is logged here instead of being reported as
// a generic failure to connect.
if (cbData.connData.nError != 691)
{
_log.Info("Sending epcmd MsgInternetFailedToConnect");
string cmd = "message /send ConnManager.MsgFailedToConnect";
EPCmdProxy.Instance.ExecuteEPCmd(cmd, out cmdOut);
}
else
{
_log.Info("Got authentication error");
}
break;
case ActType.ON_CANCEL:
_log.Info("Sending epcmd MsgUIOnCancel");
string cancelCmd = "message /send UI.MsgUIOnCancel";
EPCmdProxy.Instance.ExecuteEPCmd(cancelCmd, out cmdOut);
break;
case ActType.PRE_TUNNEL:
_log.Info("Sending epcmd MsgInternetConnected");
string connectedCmd = "message /send ConnManager.MsgConnected";
EPCmdProxy.Instance.ExecuteEPCmd(connectedCmd, out cmdOut);
break;
}       
}

// Invokes connectionStatusChanged delegate
OnDialConnStatusChanged(cbData);
}

/// <summary>
/// An error, a connect and a cancel all produce a start record; only POST_DISCONNECT produces a stop
/// record. Other action types are ignored.
/// </summary>
private void SQMStatusCallback(SQMCallbackData cbData)
{
_log.Info("SQMStatusCallback: ActType {0}", 
                    cbData.actType.ToString());

switch (cbData.actType)
{
case (ActType.ON_ERROR):
OnUploadSQMStartRecord(cbData.sqmData);
break;

case (ActType.PRE_TUNNEL):
OnUploadSQMStartRecord(cbData.sqmData);
break;

case (ActType.ON_CANCEL):
OnUploadSQMStartRecord(cbData.sqmData);
break;

case (ActType.POST_DISCONNECT):
OnUploadSQMStopRecord(cbData.sqmData);
break;
}
}

private void OnUploadSQMStartRecord(SQMData sqmData)
{
// Do preprocessing to fill the session params
CSQMDialSessionParams sqmDialParams = DialUtil.Instance.GetSQMDialSessionParams(sqmData);

// Indicate that this record is a start record
sqmDialParams.IsStartRecord = true;

// Create a SQM util object and upload the connection properties
SQMUtil sqmUtil = new SQMUtil();
sqmUtil.CreateAndUploadSQMConnectionRecord(sqmDialParams);

_log.Info("Uploading SQM start record complete");
}

private void OnUploadSQMStopRecord(SQMData sqmData)
{
// Do preprocessing to fill the session params
CSQMDialSessionParams sqmDialParams = DialUtil.Instance.GetSQMDialSessionParams(sqmData);

// Indicate that this record is not a start record
sqmDialParams.IsStartRecord = false;

// Create a SQM util object. Call SQMUtil to upload the connection properties
SQMUtil sqmUtil = new SQMUtil();
sqmUtil.CreateAndUploadSQMDisconnectionRecord(sqmDialParams);

_log.Info("Uploading SQM stop record complete");
}

}
}
