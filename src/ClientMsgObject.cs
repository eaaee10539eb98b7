/// <summary>
/// ClientMsgAct defines powers of two used as bit flags, and ClientMsgObject keeps any mix of them
/// OR-ed into act beside a message and arguments; each Is property tests one bit and each Set
/// method adds one.
/// </summary>
public class ClientMsgAct {
	public static int Success = 1;
	public static int ShowMsg = 2;
	public static int ReloadData = 4;
	public static int RetrySendServer = 8;
	public static int BackToTitle = 16;
	public static int ResetData = 32;
}

public class ClientMsgObject {
	public string msg;
	public int act;
	public object[] args;

	public bool IsSuccess {
		get {
			// Masks out one bit, so act = 5 (Success | ReloadData) gives true here and in
			// IsReloadData but false in IsShowMsg.
			return (act & ClientMsgAct.Success) == ClientMsgAct.Success;
		}
	}

	public bool IsShowMsg {
		get {
			return (act & ClientMsgAct.ShowMsg) == ClientMsgAct.ShowMsg;
		}
	}

	public bool IsReloadData {
		get {
			return (act & ClientMsgAct.ReloadData) == ClientMsgAct.ReloadData;
		}
	}

	public bool IsRetrySendServer {
		get {
			return (act & ClientMsgAct.RetrySendServer) == ClientMsgAct.RetrySendServer;
		}
	}

	public bool IsBackToTitle {
		get {
			return (act & ClientMsgAct.BackToTitle) == ClientMsgAct.BackToTitle;
		}
	}

	public bool IsResetData {
		get {
			return (act & ClientMsgAct.ResetData) == ClientMsgAct.ResetData;
		}
	}

	public void SetSuccessAct() {
		// OR only adds the bit, so repeat calls change nothing.
		act |= ClientMsgAct.Success;
	}

	public void SetShowMsgAct() {
		act |= ClientMsgAct.ShowMsg;
	}

	public void SetReloadAct() {
		act |= ClientMsgAct.ReloadData;
	}

	public void SetRetryAct() {
		act |= ClientMsgAct.RetrySendServer;
	}

	public void SetBackToTitleAct() {
		act |= ClientMsgAct.BackToTitle;
	}
}
