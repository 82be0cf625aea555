/*
 * Shows the player's code whenever the view is enabled, and prompts for a code to redeem.
 */
using UnityEngine;
using UnityEngine.UI;

public class CloudView : MonoBehaviour {
    public Text text;
    private static System.Action<string> tl;
 
    private void OnEnable() {
        text.text = TextLang.get("code") + ": " + MultiplayerSocial.instance.getCode();
    }

	public void reddem() {
        WriteTextScreen.instance.show("Write your code:", (code) => {
            // A false result from redemption shows the localized invalid-code message.
            if (!MultiplayerSocial.instance.reddemCode(code)) {
                MsgManager.show(TextLang.get("invalid_code"), MsgMode.Msg);
            }
        });
	}
}
