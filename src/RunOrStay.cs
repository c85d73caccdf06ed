/*
 * Drives a character's Animator from arrow keys and from text commands passed to Handle, and
 * speaks text through an external espeak process. Handle may be called from another thread, so it
 * only records a command code in emul and a one-second lifetime in emultim, under lock(this).
 * Update, on Unity's main thread, reads and expires that code each frame. It then merges the code
 * with keyboard input and writes the animator parameters.
 */
using System.Collections;
using UnityEngine;

public class RunOrStay : MonoBehaviour
{
 
    private Animator anim;
 
    /// <summary>
    /// Set while this script is driving Turn or Forward. The parameter is written back to 0 only
    /// once on release, instead of every frame, which leaves LookAround free to drive Turn.
    /// </summary>
    private bool controlledTurn = false;
    private bool controlledForward = false;
    /// <summary>
    /// Pending command code: 0 none, 1 forward, 2 right turn, 3 left turn, 4 explode the object
    /// named Cube.
    /// </summary>
    private int emul;
    /// <summary>
    /// Seconds left before emul is cleared.
    /// </summary>
    private float emultim;

    void Start ()
    {
        anim = GetComponent<Animator>();
        emul=0;
        emultim = 0;
    }

    /// <summary>
    /// Reports whether the pattern matches anywhere in the lowercased command and puts the first
    /// capture group's text in parameter. For example, "Povedz Ahoj" against "povedz (.*)" gives
    /// "ahoj".
    /// </summary>
    private bool Matching (string command, string pattern, out string parameter)
    {
        parameter = "";
        System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(pattern);
        if(r.IsMatch(command.ToLower())){
		System.Text.RegularExpressions.GroupCollection groups = r.Match(command.ToLower()).Groups; if(groups.Count>0) parameter = groups[1].Value;
		return true;
        }else return false; 
    }

    void Speak (string txt)
	{
		// Starts espeak with voice sk from paths relative to the working directory and does not
		// wait for it to finish. Double quotes and backslashes are stripped so the text stays
		// inside the one quoted argument.
		System.Diagnostics.Process p = new System.Diagnostics.Process();

		System.Environment.SetEnvironmentVariable("ESPEAK_DATA_PATH", @"..\espeak");

		p.StartInfo.FileName = @"..\espeak\espeak.exe";
		p.StartInfo.Arguments = "-v sk \"" + (txt ?? "").Replace("\"", "").Replace("\\", "") + "\"";
		p.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
		p.Start();
		p.Dispose();
	}

 	public void Handle(string command){
	print ("handling "+command);
        string parm;
	// The lock keeps the emul and emultim pair consistent with Update, which reads and resets
	// them.
	lock (this)
	if(Matching(command, "povedz (.*)", out parm)){
	  print ("hovorim "+parm);
	  Speak(parm);
	}else if(command == "dopredu"){
	  emul = 1;
           emultim = 1f;
	  print("emul "+emul);
	}else if(Matching(command, "doprava", out parm)){
	  emul = 2;
	  emultim = 1f;
	  print("emul "+emul);
	}else if(Matching(command, "doľava", out parm)||Matching(command, "dolava", out parm)){
	  emul = 3;
	  emultim = 1f;
	  print("emul "+emul);
	}else if(Matching(command, "bum", out parm)){
	  emul = 4;
	  emultim = 1f;
	  print("emul "+emul);
	}
 	}

	void Update ()
    {
	lock (this) {
	// The explode command acts once: emul is cleared in the same frame instead of waiting out
	// emultim.
	if(emul==4){
		GameObject gameObject = GameObject.Find("Cube");
		Exploder exploder = gameObject.GetComponent<Exploder>();		
		exploder.Explode();
		emul = 0;		
        }
	// Each command lasts about one second. emultim starts at 1, and at 60 frames per second about
	// 60 deltas of 0.0167 take it below 0, when emul returns to 0.
	emultim -= Time.deltaTime;
        if(emultim<0) {
             emul=0;
             emultim = 0;
        }
	}


        //Forward
        if (Input.GetKey(KeyCode.UpArrow) || emul == 1) {
            anim.SetFloat("Forward", 1);
            controlledForward = true;
        } else if (controlledForward) {
            anim.SetFloat("Forward", 0);
            controlledForward = false;
        }
 
        //Turning
        if (Input.GetKey(KeyCode.LeftArrow) || emul == 3) {
            // Left is checked first, so it wins when both left and right are active.
            anim.SetFloat("Turn", -1);
            controlledTurn = true;
        } else if (Input.GetKey(KeyCode.RightArrow) || emul == 2) {
            anim.SetFloat("Turn", 1);
            controlledTurn = true;
        } else if (controlledTurn) {
            anim.SetFloat("Turn", 0);
            controlledTurn = false;
        }
 
        //Crouch
        if (Input.GetKey(KeyCode.DownArrow)) {
            // Crouch and OnGround are rewritten every frame, so they follow the keys held right
            // now.
            anim.SetBool("Crouch", true);
        } else {
            anim.SetBool("Crouch", false);
        }

         if (Input.GetKey(KeyCode.Return)) {
              anim.SetBool("OnGround", false);
         } else {
             anim.SetBool("OnGround", true);
         }

	//Looking on side.
        if (Input.GetKeyDown(KeyCode.L)) {
            // Pressing L again while one is running starts a second coroutine alongside it.
            StartCoroutine("LookAround");
        }

	//Say hello.
        if (Input.GetKeyDown(KeyCode.S)) {
           Speak("Ahoj");
        }
    }

 
    /// <summary>
    /// Swings Turn right and left for three seconds each, twelve seconds in all, then sets it to 0.
    /// Keys or commands active meanwhile overwrite Turn in Update.
    /// </summary>
    IEnumerator LookAround()
    {
        anim.SetFloat("Turn", 1);
        yield return new WaitForSeconds(3);
        anim.SetFloat("Turn", -1);
        yield return new WaitForSeconds(3);
        anim.SetFloat("Turn", 1);
        yield return new WaitForSeconds(3);
        anim.SetFloat("Turn", -1);
        yield return new WaitForSeconds(3);
        anim.SetFloat("Turn", 0);
    }
}
