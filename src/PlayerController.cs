/*
 * Moves the rigidbody player from input and drives its camera, sounds and particles. Update
 * handles input timing: the jump buffer and coyote window, and a charged launch that builds while
 * the launch button is held on the ground and fires on release. FixedUpdate handles the physics:
 * it eases horizontal velocity, friction and the global gravity, tracks stillness and air time,
 * and detects landings. The static instance is set in Awake and read by other scripts, and the
 * camera settings go through the virtual camera's POV component.
 */
using System.Collections;
using UnityEngine;

[SelectionBase]
public class PlayerController : MonoBehaviour
{
    public float movementStrength;
    public float runStrengthMod = 2f;

    public float jumpStrength;
    public float launchShake = 0.15f;
    public float minLaunchStrength;
    public float maxLaunchStrength;

    public float minLaunchTime;
    public float maxLaunchTime;

    public float maxLaunchShake;
    public float shakeRate;

    public float maxLaunchWidth;
    public Transform launchBar;
    public CanvasGroup launchBarGroup;
    public Animator animator;
    public AnimationCurve landingIntensity;

    public float particleMod;
    public float minParticles;
    public float maxParticles;
    public ParticleSystem particles;
    public Transform particlePivot;

    public float acceleration = 12f;
    public float bufferTime = 0.2f;
    public float coyoteTime = 0.1f;

    public float timeBetweenStepsWalk = 0.15f;
    public float timeBetweenStepsRun = 0.1f;

    public float groundedGrav;
    public float normalGrav;
    public float gravRate;

    public PhysicMaterial bottomMaterial;
    public float movingFriction;
    public float stationaryFriction = 8f;

    public float fov;
    public float runningFov;
    public float fovRate = 6f;

    public Rigidbody rb;
    public Transform cameraTransform;

    public bool isRunning;

    public bool canControl = true;

    public AudioController launchCharge;
    public AudioController launchFire;
    public AudioController fallingSwoosh;
    public AnimationCurve speedToVolume;
    public AnimationCurve launchTimeToVolume;

    public Cinemachine.CinemachineVirtualCamera vcam;
    public Camera finalCam;
    public Cinemachine.CinemachinePOV pov;
    private Cinemachine.CinemachineBasicMultiChannelPerlin perlin;

    public float accelTime;
    public float decelTime;

    public float horizSpeed;
    public float vertSpeed;

    public static PlayerController instance;

    private bool launching = false;

    public bool frozen;
    public bool onGround => groundChecker.onGround;
    /// <summary>
    /// True once more than 0.2 seconds have passed since the last jump or launch, and either the
    /// ground checker saw ground within coyoteTime or vertical speed recently stayed under 0.1 for
    /// 0.1 seconds, so resting on something the checker misses still counts.
    /// </summary>
    public bool effectivelyGrounded => timeSinceJump > 0.2f && (timeSinceGrounded <= coyoteTime || timeSinceStill <= 0.1f);

    /// <summary>
    /// The timers start far above their thresholds, so no buffered jump or coyote window is open on
    /// the first frame.
    /// </summary>
    private float jumpBuffer = 100f;
    private float timeSinceGrounded = 100f;
    private float timeSinceJump = 100f;
    private float movementMod = 1f;
    private float timeStill = 100f;
    private float timeSinceStill = 100f;

    private float launchTime = 0f;
    private float targetShake, bonusShake;
    private float shake;

    private float airTime;

    private float stepTime;

    private Coroutine shakeCoroutine;


    public GroundChecker groundChecker;

    private Vector3 lastVelocity = Vector3.zero;
    private float grav;
    private bool lastOnGround = false;

    private void Awake()
    {
        instance = this;
        pov = vcam.GetCinemachineComponent<Cinemachine.CinemachinePOV>();
        perlin = vcam.GetCinemachineComponent<Cinemachine.CinemachineBasicMultiChannelPerlin>();

        grav = normalGrav;
    }

    private void Update()
    {
        // The cursor is free and visible while paused, transitioning or answering a question, and
        // locked otherwise.
        Cursor.visible = InterfaceManager.instance.paused || InterfaceManager.instance.transitioning || DialogueManager.instance.askingQuestion;
        Cursor.lockState = (InterfaceManager.instance.paused || InterfaceManager.instance.transitioning || DialogueManager.instance.askingQuestion) ? CursorLockMode.None : CursorLockMode.Locked;

        jumpBuffer += Time.deltaTime;
        if (Input.GetButtonDown("Jump"))
        {
            jumpBuffer = 0f;
        }

        timeSinceGrounded += Time.deltaTime;
        timeSinceJump += Time.deltaTime;
        // Ground only counts 0.1 seconds after a jump, so the checker still touching ground at
        // takeoff cannot reopen the coyote window.
        if (onGround && timeSinceJump > 0.1f)
        {
            timeSinceGrounded = 0f;
        }
        // A press counts for bufferTime seconds. With bufferTime 0.2, a press 0.15 seconds before
        // touching down still jumps on landing.
        if (jumpBuffer <= bufferTime && timeSinceGrounded <= coyoteTime)
        {
            rb.velocity = new Vector3(rb.velocity.x, jumpStrength, rb.velocity.z);
            // Pushing both timers to 1000 uses them up, so one press gives one jump. Gravity is
            // reset because it eases toward groundedGrav on the ground, and resetting launchTime
            // cancels any charge.
            jumpBuffer = 1000f;
            timeSinceGrounded = 1000f;
            timeSinceJump = 0f;
            grav = normalGrav;
            Physics.gravity = Vector3.down * grav;
            launchTime = 0f;
        }

        if (Input.GetButton("Launch") && effectivelyGrounded)
        {
            // largeJumps doubles the longest charge time, and also the shake, bar width and
            // strength below.
            float maxLTime = SaveManager.instance.currentState.largeJumps ? maxLaunchTime * 2f : maxLaunchTime;

            launchTime += Time.deltaTime;

            //Launch looks:
            movementMod = 1f - Mathf.Clamp01(launchTime / maxLTime);
            targetShake = Mathf.Clamp01(launchTime / maxLTime) * (SaveManager.instance.currentState.largeJumps ? maxLaunchShake * 2f : maxLaunchShake);
            launchBar.localScale = new Vector3(Mathf.Clamp01(launchTime / maxLTime) * (SaveManager.instance.currentState.largeJumps ? maxLaunchWidth * 2f : maxLaunchWidth), 1, 1);
            // The bar stays at 0.7 alpha below minLaunchTime, moves from 0.75 to 0.85 while
            // charging, and reaches 1 when full.
            launchBarGroup.alpha = launchTime < minLaunchTime ? 0.7f : launchTime >= maxLTime ? 1f : Mathf.Lerp(0.75f, 0.85f, Utils.Remap(launchTime, minLaunchTime, maxLTime, 0f, 1f));
            launchCharge.targetVolume = Mathf.Clamp01(launchTime / maxLTime);
        }
        else if (!InterfaceManager.instance.paused && !InterfaceManager.instance.transitioning)
        {
            // If the player leaves the ground while still holding, this branch only clears the
            // charge and does not launch.
            if (launchTime >= minLaunchTime && !Input.GetButton("Launch"))
            {
                float maxLTime = SaveManager.instance.currentState.largeJumps ? maxLaunchTime * 2f : maxLaunchTime;
                // With minLaunchTime 0.2, maxLTime 1, strengths 10 and 30, a 0.6 second charge
                // remaps to halfway and gives 20. A charge held past maxLTime is clamped to the
                // strongest launch.
                float launchStrength = Utils.Remap( Mathf.Clamp(launchTime, minLaunchTime, maxLTime), minLaunchTime, maxLTime, minLaunchStrength, SaveManager.instance.currentState.largeJumps ? maxLaunchStrength * 2f : maxLaunchStrength);

                rb.velocity = new Vector3(rb.velocity.x, launchStrength, rb.velocity.z);
                grav = normalGrav;
                timeSinceGrounded = 1000f;
                Physics.gravity = Vector3.down * grav;
                // While launching, the upward speed cap in FixedUpdate is skipped and running is
                // kept. It clears once the player is effectively grounded again.
                launching = true;
                timeSinceJump = 0f;

                Shake(launchShake * launchStrength, 0.05f, 0.1f, 0.5f);

                isRunning = true;

                launchFire.SetVolume(launchTimeToVolume.Evaluate(Mathf.Clamp01(launchTime / maxLTime)));
                launchFire.PlayRandomised();
            }

            launchTime = 0f;

            //Launch looks:
            targetShake = 0f;
            movementMod = 1f;
            launchBar.localScale = new Vector3(0, 1, 1);

            launchCharge.targetVolume = 0f;
        }

        // The charge shake eases toward its target at shakeRate, and the bonus from Shake is added
        // on top.
        shake = Mathf.Lerp(shake, targetShake, Time.deltaTime * shakeRate);
        perlin.m_AmplitudeGain = shake + bonusShake;

        fallingSwoosh.targetVolume = speedToVolume.Evaluate(rb.velocity.sqrMagnitude);
    }

    private void FixedUpdate()
    {
        // Input is rotated by the camera's yaw, so forward follows the view.
        Vector2 movement = canControl ? new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical")) : Vector2.zero;
        if (movement.sqrMagnitude > 0f)
        {
            movement = Utils.RotateVectorNorm(movement, -cameraTransform.eulerAngles.y);
        }

        if (Input.GetButton("Run"))
        {
            isRunning = true;
        }

        if (movement.sqrMagnitude <= 0f && !launching)
        {
            isRunning = false;
        }

        // Footsteps play only when moving on the ground without charging. Setting stepTime to 1000
        // otherwise makes the first step play at once.
        if (movement.sqrMagnitude > 0f && onGround && launchTime <= 0f)
        {
            stepTime += Time.fixedDeltaTime;
            if (stepTime >= (isRunning ? timeBetweenStepsRun : timeBetweenStepsWalk))
            {
                stepTime = 0f;
                //SOUND:
                AudioManager.instance.PlaySound(SoundType.footstep, 1f, isRunning ? 1.05f : 1f);
            }
        }
        else
        {
            stepTime = 1000f;
        }

        float movementTotal = movementStrength * (isRunning ? runStrengthMod : 1f);
        // Horizontal velocity moves toward the target by a fraction of acceleration times the step
        // each tick, and vertical velocity is left to physics.
        rb.velocity = new Vector3(Mathf.Lerp(rb.velocity.x, movement.x * movementTotal * movementMod, acceleration * Time.fixedDeltaTime), rb.velocity.y, Mathf.Lerp(rb.velocity.z, movement.y * movementTotal * movementMod, acceleration * Time.fixedDeltaTime));
        // High static friction holds the player still when idle or charging on the ground, or when
        // falling during a launch. Moving friction applies otherwise.
        bottomMaterial.staticFriction = (movement.sqrMagnitude <= 0f || launchTime > 0f) && (onGround || effectivelyGrounded) || (launching && rb.velocity.y <= 0f) ? stationaryFriction : movingFriction;

        // Upward speed is capped at a normal jump, so bumps cannot throw the player higher. A
        // launch is exempt.
        if (canControl && rb.velocity.y > jumpStrength && !launching)
        {
            rb.velocity = new Vector3(rb.velocity.x, jumpStrength, rb.velocity.z);
        }

        // Physics.gravity is global, so easing it affects every rigidbody in the scene.
        grav = Mathf.Lerp(grav, onGround ? groundedGrav : normalGrav, Time.fixedDeltaTime * gravRate);
        Physics.gravity = Vector3.down * grav;

        // After 0.1 seconds of near-zero vertical speed, timeSinceStill resets. This feeds
        // effectivelyGrounded.
        if (Mathf.Abs(rb.velocity.y) < 0.1f)
        {
            timeStill += Time.fixedDeltaTime;
            if (timeStill >= 0.1f)
            {
                timeSinceStill = 0f;
            }
        }
        else
        {
            timeStill = 0f;
            timeSinceStill += Time.fixedDeltaTime;
        }

        if (launching && effectivelyGrounded)
        {
            launching = false;
        }

        // LookRotation needs a nonzero direction, so the pivot keeps its last facing when nearly
        // still.
        if (rb.velocity.sqrMagnitude > 0.1f)
        {
            particlePivot.transform.rotation = Quaternion.LookRotation(rb.velocity);
        }

        ParticleSystem.EmissionModule em = particles.emission;
        // The emission rate grows with squared speed. Below minParticles it is cut to zero, and
        // above maxParticles it is capped.
        float rate = rb.velocity.sqrMagnitude * particleMod;
        if (rate < minParticles)
        {
            rate = 0f;
        }
        else if (rate > maxParticles)
        {
            rate = maxParticles;
        }
        em.rateOverTime = rate;

        if (lastVelocity.y < 0f)
        {
            // A landing is a fall in the last step that either just made ground contact or lost at
            // least half its downward speed. For example, going from -10 to -4 counts because -4
            // is at least -5. The curve maps air time to intensity 1 to 3, and any other value
            // plays nothing.
            if (((!lastOnGround && onGround) || (rb.velocity.y >= lastVelocity.y / 2f)))
            {
                switch (Utils.FloorToInt(landingIntensity.Evaluate(airTime)))
                {
                    case 1:
                        AudioManager.instance.PlaySound(SoundType.landing, 0.1f);
                        animator.SetTrigger("Small");
                        break;
                    case 2:
                        AudioManager.instance.PlaySound(SoundType.landing, 0.25f);
                        animator.SetTrigger("Medium");
                        break;
                    case 3:
                        AudioManager.instance.PlaySound(SoundType.landing);
                        animator.SetTrigger("Large");
                        break;
                    default:
                        break;
                }
                airTime = 0f;
            }
        }

        if (onGround)
        {
            // Air time only grows while off the ground, so it measures the current fall.
            airTime = 0f;
        }
        else
        {
            airTime += Time.fixedDeltaTime;
        }

        lastOnGround = onGround;
        lastVelocity = rb.velocity;

        // Zeroing velocity comes last, after every other step has run, so a frozen player stays
        // put while the timers keep running.
        if (frozen)
        {
            rb.velocity = Vector3.zero;
        }
    }

    public void SetCanControl(bool canControl)
    {
        this.canControl = canControl;
        // The POV is disabled as well, so looking stops along with movement.
        pov.enabled = canControl;
    }

    public void SetLookingAngle(float horizAngle, float vertAngle)
    {
        pov.m_HorizontalAxis.Value = horizAngle;
        pov.m_VerticalAxis.Value = vertAngle;
    }

    public void LookAt(Vector3 position)
    {
        Vector3 direction = Quaternion.LookRotation(position - GlobalTransform.TransformPoint(transform.position), Vector3.up).eulerAngles;
        // The yaw goes to the horizontal axis and the pitch to the vertical axis.
        SetLookingAngle(direction.y, direction.x);
    }

    public void Shake(float strength, float timeIn, float timeHold, float timeOut)
    {
        // The running shake is stopped before a new one starts, so only one coroutine writes
        // bonusShake at a time.
        if (shakeCoroutine != null)
        {
            StopCoroutine(shakeCoroutine);
        }
        shakeCoroutine = StartCoroutine(ShakeIEnum(strength, timeIn, timeHold, timeOut));
    }

    private IEnumerator ShakeIEnum(float strength, float timeIn, float timeHold, float timeOut)
    {
        // The shake ramps up linearly over timeIn, holds for timeHold, then ramps down over
        // timeOut and ends at zero. A zero timeIn or timeOut skips its loop, so nothing divides by
        // zero.
        float time = 0;
        while (time < timeIn)
        {
            bonusShake = strength * time / timeIn;
            yield return null;
            time += Time.deltaTime;
        }
        bonusShake = strength;
        yield return new WaitForSeconds(timeHold);
        time = 0;
        while (time < timeOut)
        {
            bonusShake = strength * (1f - (time / timeOut));
            yield return null;
            time += Time.deltaTime;
        }
        bonusShake = 0;
    }

    public void SetFrozen(bool frozen)
    {
        this.frozen = frozen;
        pov.enabled = !frozen;
    }

    public void SetSensitivity(float value)
    {
        // The sensitivity multiplies the base speeds, so 1 restores them.
        pov.m_VerticalAxis.m_MaxSpeed = vertSpeed * value;
        pov.m_HorizontalAxis.m_MaxSpeed = horizSpeed * value;
    }

    public void SetUseAcceleration(bool accelerate)
    {
        if (accelerate)
        {
            pov.m_VerticalAxis.m_AccelTime = accelTime;
            pov.m_HorizontalAxis.m_AccelTime = accelTime;
            pov.m_VerticalAxis.m_DecelTime = decelTime;
            pov.m_HorizontalAxis.m_DecelTime = decelTime;
        }
        else
        {
            pov.m_VerticalAxis.m_AccelTime = 0f;
            pov.m_HorizontalAxis.m_AccelTime = 0f;
            pov.m_VerticalAxis.m_DecelTime = 0f;
            pov.m_HorizontalAxis.m_DecelTime = 0f;
        }
    }

    public void SetInvertY(bool invert)
    {
        pov.m_VerticalAxis.m_InvertInput = !invert;
    }
}
