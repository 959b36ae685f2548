/*
 * First-person controller for the player. Each frame it reads input to move a CharacterController
 * with jumping and gravity, and turns the camera with the mouse. It raises events when walking
 * starts, stops or changes speed. It also takes damage, updates the health bar and ends the game
 * on death. Movement and looking are blocked whenever the GameManager's LockPlayer flag is set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class FloatEvent : UnityEvent<float> { }

[RequireComponent(typeof(CharacterController))]
public class PlayerController : PlayerCombatBase
{
    
    [SerializeField] private GameObject gameOver;

    [SerializeField] List<GameObject> playerMesh = new List<GameObject>();


    public float walkingSpeed = 7.5f;
    public float runningSpeed = 11.5f;
    public float jumpSpeed = 8.0f;
    public float gravity = 20.0f;
    public float lookSpeed = 2.0f;
    public float lookXLimit = 45.0f;
    public UnityEvent onStartWalking;
    public UnityEvent onStopWalking;
    public FloatEvent onChangeWalkSpeed;

    Vector3 moveDirection = Vector3.zero;
    private bool isWalking = false;

    private bool canMove => !Singleton<GameManager>.Instance.LockPlayer;
    private Camera playerCamera;
    private CharacterController characterController;

    private float rotationX = 0;
    //DMG stuff
    public override void TakeDamage(float damage, Transform enemy)
    {
        CreateDamageEffects(enemy);

        CurrentHealth -= damage;
        // Health is clamped at 0 before the bar update. With maxHealth 100, 30 damage taken at
        // full health leaves 70, and the bar gets 0.7.
        CurrentHealth = CurrentHealth < 0 ? 0 : CurrentHealth;
        Singleton<PlayerHealthbarManager>.Instance.UpdateHealthbar(CurrentHealth/maxHealth);

        // Death triggers below 0.1 rather than at exactly 0, so float leftovers count as dead.
        if (CurrentHealth < 0.1f)
            Die();
    }

    private void CreateDamageEffects(Transform enemy)
    {
        Singleton<GameUiManager>.Instance.ShowDamageEffect();

        if (enemy == null)
            return;

        // A direction indicator is created only when the attacker is out of view.
        if(!DamageIndicatorSystem.CheckIfObjectInSight(enemy))
            DamageIndicatorSystem.CreateIndicator(enemy);
    }

    protected override void Die()
    {
        Debug.LogError("PLAYER DIED, END THE GAME! TODO...");
        gameOver.SetActive(true);
        foreach (var item in playerMesh)
        {
            item.SetActive(false);
        }
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        // Setting the time scale to 0 freezes scaled time. Setting LockPlayer turns off canMove,
        // which stops input movement and mouse look.
        Time.timeScale = 0;
        Singleton<GameManager>.Instance.LockPlayer = true;
    }

    protected override void Start()
    {
        base.Start();

        characterController = GetComponent<CharacterController>();
        playerCamera = Camera.main;
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    void Update()
    {
        Vector3 forward = transform.TransformDirection(Vector3.forward);
        Vector3 right = transform.TransformDirection(Vector3.right);

        bool isRunning = Input.GetKey(KeyCode.LeftShift);
        float curSpeedX = canMove ? (isRunning ? runningSpeed : walkingSpeed) * Input.GetAxis("Vertical") : 0;
        float curSpeedY = canMove ? (isRunning ? runningSpeed : walkingSpeed) * Input.GetAxis("Horizontal") : 0;
        // Vertical speed carries over from the last frame so gravity can build up while airborne.
        float movementDirectionY = moveDirection.y;
        moveDirection = (forward * curSpeedX) + (right * curSpeedY);

        if (Input.GetButton("Jump") && canMove && characterController.isGrounded)
        {
            moveDirection.y = jumpSpeed;
        }
        else
        {
            moveDirection.y = movementDirectionY;
        }

        // With gravity 20 at 60 frames per second, vertical speed drops by about 0.33 each frame
        // while not grounded.
        if (!characterController.isGrounded)
        {
            moveDirection.y -= gravity * Time.deltaTime;
        }

        characterController.Move(moveDirection * Time.deltaTime);

        if (canMove)
        {
            // Mouse Y tilts only the camera, kept within plus or minus lookXLimit. Mouse X turns
            // the whole body.
            rotationX += -Input.GetAxis("Mouse Y") * lookSpeed;
            rotationX = Mathf.Clamp(rotationX, -lookXLimit, lookXLimit);
            playerCamera.transform.localRotation = Quaternion.Euler(rotationX, 0, 0);
            transform.rotation *= Quaternion.Euler(0, Input.GetAxis("Mouse X") * lookSpeed, 0);
        }

        // Only the forward and backward speed is reported, so sideways or backward movement sends
        // 0 or a negative value.
        onChangeWalkSpeed.Invoke(curSpeedX);

        // Speeds above about 0.32 (squared 0.1) while grounded count as walking. The start and
        // stop events fire only when this state changes, not every frame.
        if (characterController.velocity.sqrMagnitude > 0.1f && characterController.isGrounded && canMove)
        {
            if (!isWalking)
            {
                isWalking = true;
                onStartWalking.Invoke();
                onChangeWalkSpeed.Invoke(curSpeedX);
            }
        }
        else
        {
            if (isWalking)
            {
                isWalking = false;
                onStopWalking.Invoke();
            }
        }
    }
}
