/*
 * Drives an on-screen instruction sequence for a controller-based flight experience. Start
 * launches one long coroutine that steps through messages shown by a SmoothTextChanger, animates a
 * 3D controller model with DOTween, and waits on state held by BonoboMain: steering target, intro
 * progress, portal triggers and the boid attractor. Update tracks the controller's twist against
 * the angle where the current touch began, producing thumbPosition, which the sequence polls to
 * detect a twist. The looping helper coroutines never finish on their own and end only when the
 * sequence calls StopCoroutine. The ocean-dive and exit coroutines each show one message and are
 * started through their public Do methods.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;


public class BonoboInstructions : MonoBehaviour 
{
	public	BonoboMain			main;

	public	SmoothTextChanger	instructionTextChanger;
    public  SmoothTextChanger   clickTextChanger;

    public  GameObject          controllerGO;
    public  GameObject          controllerThumbMarker;

    public  Texture             controllerTexDefault;
    public  Texture             controllerTexMainButton;
    
	[HeaderAttribute("Text fields")]
	public  string              t_TiltUp                    = "Tilt your controller up and down to fly";
	public  string              t_PointLeftRight            = "Point your controller left and right to steer";
	public  string              t_Portals                   = "Fly through portals to progress";
	public  string              t_GatherFlock               = "Hold top button to gather the flock";
	public  string              t_twistController           = "Move thumb while holding to change the flock's behaviour";
	public  string              t_Flow                      = "Follow flow lines to the next portal";
	public  string              t_Ocean                     = "Dive into the ocean";
    public  string              t_ExitSequence              = "Pass through the final portal to end";

    public float                controllerScale = 1f;
    public  float               interval;

    /// <summary>
    /// True while waiting for a touch. Update clears it on touch-down, so the twist origin is
    /// captured once per hold, and sets it again on touch-up.
    /// </summary>
    private bool                listeningForStartingPos     = true;
    /// <summary>
    /// Counts frames with the attractor on during the flock step. It is never reset, so separate
    /// holds add up toward 120.
    /// </summary>
    private int                 flockAttractCount           = 0;
    private bool                firstPortalLaunched         = false;
    /// <summary>
    /// Frames spent in the portal loop. Once the count passes 480, the portal is relaunched and the
    /// count restarts.
    /// </summary>
    private int                 waitForPortalCount          = 0;
    private float               startingTwistPos            = 0;
    private float               thumbPosition               = 0;
    private float               thumbPositionComplement     = 1;

    private Coroutine           tutorialRoutine;
    private Coroutine           oceanDiveRoutine;

	// Use this for initialization
	void Start ()
	{
		tutorialRoutine = StartCoroutine( TutorialSequence() );	
	}
	
	// Update is called once per frame
	void Update ()
	{
		if ( GvrController.TouchDown && listeningForStartingPos )
		{
			startingTwistPos 				= GvrController.Orientation.eulerAngles.z;
			listeningForStartingPos         = false;
		}

        if ( GvrController.TouchUp && !listeningForStartingPos )
        {
            // Resetting to 0 means that between touches the twist is measured from a 0-degree
            // origin.
            startingTwistPos                = 0;
            main.heavy.SendEvent( Hv_outlier_main_AudioLib.Event.Touchup );
            listeningForStartingPos         = true;
        }

        float twistDeg                      = GvrController.Orientation.eulerAngles.z;
        // The result is the value that the twist step of TutorialSequence compares against 0.4.
        thumbPosition                       = StageController.GetStateSwitchValue( startingTwistPos, twistDeg, 0.5f );
        thumbPositionComplement             = 1 - thumbPosition;
    }

	/// <summary>
	/// Each step is ordered and waits on a timer or a polled condition. If a condition never
	/// becomes true (no portal pass, no attractor, no twist), the sequence stays at that step.
	/// </summary>
	public IEnumerator TutorialSequence()
	{
        int instructionWaitCounter = 0;

        // initialise
        main.steering.freezeX = true;
        // The model is scaled to zero rather than deactivated, so the DOScale tweens below can
        // grow it in.
        controllerGO.transform.localScale = Vector3.zero;

        // The trail width is saved and zeroed here, then tweened back to the saved value in the
        // flow-line step.
        float originalTrailLineWidth = main.trails.lineWidth;
        main.trails.lineWidth = 0;

        // initialise
        Vector3 startingTarget                      = main.steering.target;
        main.stageTriggerManager.armed              = false;

        // wait for the ship to escare the underwater area
		yield return new WaitForSeconds( 3f );

		// do 3 instructions, 1 for point left/right, one for tilt up/down and one for portals
		main.intro.targetProgress                   += 0.2f;

        // show the first instruction
        showNextInstruction( t_PointLeftRight );

        // allow movement
        main.steering.freezeX = false;

        // Loops forever; the handle is kept so it can be stopped after the 8-second wait.
        Coroutine pointRoutine =  StartCoroutine( PointControllerHorizontally() );
        
        // animate controller scale up from zero to some value
        controllerGO.transform.DOScale( Vector3.one * controllerScale, 0.5f ).SetEase( Ease.InOutQuad );
        
        // wait for the submarine uhhh to do something
        startingTarget = main.steering.target;
        main.intro.targetProgress                   += 0.2f;

        yield return new WaitForSeconds( 8f );

        StopCoroutine( pointRoutine );
        instructionTextChanger.SetText( string.Empty );
        // The model is deactivated only once the shrink finishes, so the flock step must call
        // SetActive(true) before showing it again.
        controllerGO.transform.DOScale( Vector3.zero, 1f ).SetEase( Ease.InOutSine ).OnComplete( ()=>
            {
                controllerGO.SetActive( false );
            }
        );

		main.intro.targetProgress                   += 0.2f;

        // show the next instruction after some time or when we've gone through a portal
        yield return new WaitForSeconds( 2f );

        // Subscribing before launching means the flying event from this first launch is not
        // missed. OnTriggerFlying removes itself after one call.
        main.stageTriggerManager.triggerFlying      += OnTriggerFlying;
        main.stageTriggerManager.LaunchStageTrigger();

        while( !firstPortalLaunched )
        {
            yield return null;
        }

        showNextInstruction( t_Portals );

        // repeat launching portals until we've passed the first one
        while( main.currentState == BonoboMain.States.Intro )
        {
            // The counter must exceed 480, so a relaunch happens every 481 frames, about 8 seconds
            // at 60 frames per second, until currentState leaves Intro.
            if ( waitForPortalCount > (60 * 8) )
            {
                waitForPortalCount = 0;
                main.stageTriggerManager.LaunchStageTrigger();
            }
            waitForPortalCount++;

            yield return null;
        }

        // clear instructions
        instructionTextChanger.SetText( string.Empty );

        // wait before show the next
        yield return new WaitForSeconds( 4f );

        // -- BEGIN FLOCKING SECTION -- //

        showNextInstruction( t_GatherFlock );
        controllerGO.SetActive( true );

        Coroutine flashButtonRoutine = StartCoroutine( FlashControllerMainButton() );

        controllerGO.transform.DOScale( Vector3.one * controllerScale, 1f ).SetEase( Ease.InOutSine ).OnComplete( ()=>
            {
            }
        );

        // wait for an instruction 'count' - i.e. enough time to understand the instructions or until we've attracted the boids to the attractor position
        instructionWaitCounter = 0;
        // To move on, the attractor must be on and at least 120 frames must have passed. If the
        // player holds the button at frame 30, the loop still runs to frame 120.
        while ( !main.boidGroups.attractorEnabled || instructionWaitCounter < 120 )
        {
            instructionWaitCounter++;
            yield return null;
        }
        // Stopping the flash can leave either texture on the model; the next loop sets the texture
        // every frame anyway.
        StopCoroutine( flashButtonRoutine );
            
        // wait until we've attracted the boids for a number of frames to hold attraction
        while ( flockAttractCount < 120 )
        {
            // Counted frames need not be consecutive. The model shows the pressed-button texture
            // while held and the default texture when released.
            if ( main.boidGroups.attractorEnabled )
            {
                flockAttractCount++;
                controllerGO.GetComponentInChildren<MeshRenderer>().material.SetTexture( "_MainTex", controllerTexMainButton );
            }
            else
            {
                controllerGO.GetComponentInChildren<MeshRenderer>().material.SetTexture( "_MainTex", controllerTexDefault );
            }

            yield return null;
        }


        // -- BEGING REVERSE CONTROL INSTRUCTIONS -- //

        // turn on instructions
        showNextInstruction( t_twistController );

        controllerGO.GetComponentInChildren<MeshRenderer>().material.SetTexture( "_MainTex", controllerTexMainButton );

        Coroutine rotateAround = StartCoroutine( RotateControllerAround() );
        
        yield return new WaitForSeconds( 2f );

        instructionWaitCounter = 0;
        // Same rule as the earlier wait, with a 360-frame minimum, about 6 seconds at 60 frames
        // per second.
        while ( !main.boidGroups.attractorEnabled  || instructionWaitCounter < 360 )
        {
            instructionWaitCounter++;
            yield return null;
        }

        // wait for a 'twist'
        while ( thumbPosition < 0.4f )
        {
            // The condition is checked only once per second, so thumbPosition must be at least 0.4
            // at one of those checks for the step to pass.
            yield return new WaitForSeconds( 1f );
        }

        StopCoroutine( rotateAround );
        // The rotation left by RotateControllerAround is reset to identity only after the model
        // has shrunk, so it is upright for the tilt demo.
        controllerGO.transform.DOScale( Vector3.zero, 1f ).SetEase( Ease.InOutSine ).OnComplete( ()=>
            {
                instructionTextChanger.SetText( string.Empty );
                controllerGO.transform.localRotation = Quaternion.identity;
            }
        );

        yield return new WaitForSeconds( 2f );

        // Waits for the player to release the attractor before the pitch step.
        while ( main.boidGroups.attractorEnabled )
        {
            yield return null;
        }

        controllerGO.GetComponentInChildren<MeshRenderer>().material.SetTexture( "_MainTex", controllerTexDefault );

        yield return new WaitForSeconds( 2f );

        showNextInstruction( t_TiltUp );

        // -- ENABLE PITCH CONTROL -- //

        Coroutine tiltRoutine = null;
        controllerGO.GetComponentInChildren<MeshRenderer>().material.SetTexture( "_MainTex", controllerTexDefault );

        // tiltRoutine is set when the 1-second scale-up finishes, well inside the 8-second wait
        // before it is stopped.
        controllerGO.transform.DOScale( Vector3.one * controllerScale, 1f ).SetEase( Ease.InOutSine ).OnComplete( ()=>
            {
                tiltRoutine = StartCoroutine( TiltControllerVertically() );
            }
        );

        yield return new WaitForSeconds( 8f );    

        StopCoroutine( tiltRoutine );
        instructionTextChanger.SetText( string.Empty );
		main.intro.targetProgress += 0.2f;

        yield return new WaitForSeconds( 2f );

        showNextInstruction( t_Flow );

        controllerGO.transform.DOScale( Vector3.zero, 1f ).SetEase( Ease.InOutSine ).OnComplete( ()=>
            {
                controllerGO.SetActive( false );
            }
        );
        
        // Tweens the trail width from its current value, 0 here, back to the width saved at the
        // start, over 2 seconds.
        DOVirtual.Float( main.trails.lineWidth, originalTrailLineWidth, 2f, (float val)=>
        {
            main.trails.lineWidth = val;
        });

        yield return new WaitForSeconds( 2f );

        instructionWaitCounter = 0;
        // Ends once the steering target has climbed to a y of 20 or more and at least 360 frames
        // have passed.
        while( main.steering.target.y < 20f || instructionWaitCounter < 360 )
        {
            instructionWaitCounter++;
            yield return null;
        }

        instructionTextChanger.SetText( string.Empty );
        yield return null;
	}

    [InspectorButton( "DoInstructions" )]
    public bool doInstructions;

    [InspectorButton( "DoOceanDiveSequence" )]
    public bool doOceanDiveSequence;
    /// <summary>
    /// The handle is stored so CancelOceanDiveSequence can stop the routine.
    /// </summary>
    public void DoOceanDiveSequence()
    {
        oceanDiveRoutine = StartCoroutine( OceanDiveSequence() );
    }


    public void CancelOceanDiveSequence()
    {
        // Also clears the text, since the routine may be stopped while its message is showing.
        if ( oceanDiveRoutine != null )
        {
            StopCoroutine( oceanDiveRoutine );
            instructionTextChanger.SetText( string.Empty );
            oceanDiveRoutine = null;
        }
    }
    public IEnumerator OceanDiveSequence()
    {
        // Shows the message after a 10-second delay and keeps it up for 3 seconds.
        yield return new WaitForSeconds( 10f );

        showNextInstruction( t_Ocean );

        yield return new WaitForSeconds( 3f );

        instructionTextChanger.SetText( string.Empty );
    }

    public void DoExitSequence()
    {
        StartCoroutine( ExitSequence() );
    }
    public IEnumerator ExitSequence()
    {
        showNextInstruction( t_ExitSequence );
        yield return new WaitForSeconds( 3f );
        instructionTextChanger.SetText( string.Empty );
    }

    /// <summary>
    /// Removes itself from the event, so the flag is set by the first flying trigger only.
    /// </summary>
    public void OnTriggerFlying()
    {
        firstPortalLaunched = true;
        main.stageTriggerManager.triggerFlying -= OnTriggerFlying;
    }

    void showNextInstruction( string text )
    {
        instructionTextChanger.SetText( text );
    }

    /// <summary>
    /// Each half rotates the model to -40 or +40 degrees about x and back. With 2 yoyo loops of 1
    /// second each, the tween takes 2 seconds, and the 3-second wait leaves the model still for 1
    /// second before the next half.
    /// </summary>
    public IEnumerator TiltControllerVertically()
    {
        float cycleTime = 1f;

        while ( true )
        {
            controllerGO.transform.DORotate( Vector3.right * -40f, cycleTime ).SetEase( Ease.InOutSine ).SetLoops(2, LoopType.Yoyo);
            yield return new WaitForSeconds( cycleTime * 3 );
            
            controllerGO.transform.DORotate( Vector3.right * 40f, cycleTime ).SetEase( Ease.InOutSine ).SetLoops(2, LoopType.Yoyo);
            yield return new WaitForSeconds( cycleTime * 3 );
        }
    }

    /// <summary>
    /// Same cycle as TiltControllerVertically, but turned about the y axis to show left and right.
    /// </summary>
    public IEnumerator PointControllerHorizontally()
    {
        float cycleTime = 1f;

        while ( true )
        {
            controllerGO.transform.DORotate( Vector3.up * -40f, cycleTime ).SetEase( Ease.InOutSine ).SetLoops(2, LoopType.Yoyo);
            yield return new WaitForSeconds( cycleTime * 3 );
            controllerGO.transform.DORotate( Vector3.up * 40f, cycleTime ).SetEase( Ease.InOutSine ).SetLoops(2, LoopType.Yoyo);
            yield return new WaitForSeconds( cycleTime * 3 );  
        }
    }

    /// <summary>
    /// Swaps the model's texture every 0.25 seconds, so the button blinks on and off twice a
    /// second.
    /// </summary>
    public IEnumerator FlashControllerMainButton()
    {
        while ( true )
        {
            controllerGO.GetComponentInChildren<MeshRenderer>().material.SetTexture( "_MainTex", controllerTexMainButton );
            yield return new WaitForSeconds( 0.25f );
            controllerGO.GetComponentInChildren<MeshRenderer>().material.SetTexture( "_MainTex", controllerTexDefault );
            yield return new WaitForSeconds( 0.25f ); 
        }
    }



    /// <summary>
    /// strength moves 1% of the remaining way to 1 each frame, so the wobble grows in and reaches
    /// 0.9 after about 230 frames. index advances 0.025 radians per frame, one full circle in about
    /// 251 frames.
    /// </summary>
    public IEnumerator RotateControllerAround()
    {
        float index = 0;
        float strength = 0;

        while ( true )
        {
            strength = Mathf.Lerp( strength, 1, 0.01f );
            // Angles peak at 20, 20 and 40 degrees. The y and z angles share the cosine, so they
            // rise and fall together.
            controllerGO.transform.localRotation = Quaternion.Euler( new Vector3( Mathf.Sin( index ) * 20 * strength, Mathf.Cos( index ) * 20 * strength, Mathf.Cos( index ) * 40 * strength ) );

            index += 0.025f;
            
            yield return null;
        }
    }

    /// <summary>
    /// Moves the thumb marker around a circle of radius 0.01 in local units at 0.05 radians per
    /// frame, one lap in about 126 frames.
    /// </summary>
    public IEnumerator SwizzleThumbMarker()
    {
        float index = 0;

        while ( true )
        {
            controllerThumbMarker.transform.localPosition = new Vector3( Mathf.Sin( index ) * 0.01f, Mathf.Cos( index ) * 0.01f, 0 );
            index += 0.05f;
            
            yield return null;
        }
    }

}
