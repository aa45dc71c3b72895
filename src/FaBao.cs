/*
 * Runs a small state machine for a 2D flying object once per physics step. Start maps each state
 * to a step function. FixedUpdate calls the function for State, or the Idle one when the object is
 * not in KnockBack and is more than 50 units from Owner. A step returns true to let FixedUpdate
 * turn toward TargetAng at RotSpeed and fly along local up, or false when it moved the object
 * itself. Two objects that meet in Atk each call BeHit, which cycles them through KnockBack and
 * WaitAtk before the next Atk.
 */
using System.Collections.Generic;
using UnityEngine;

public enum emFaBaoState
{
    None,
    Idle,
    WaitAtk,
    Atk,
    KnockBack,
}

public class FaBao : MonoBehaviour
{
    public GameObject Owner;
    public float MoveSpeed = 10.0f;
    public float RotSpeed = 360.0f; //rot speed per sec

    public FaBao Target;
    public emFaBaoState State;


    /// <summary>
    /// Heading in degrees for FixedUpdate to turn toward; the -90 after each atan2 makes 0 degrees
    /// point along +y, the axis the object moves along.
    /// </summary>
    private float TargetAng;

    private Vector3 knocktarget;
    private float knockrot;
    /// <summary>
    /// Seconds left before WaitAtk may switch to Atk; BeHit sets it and WaitAtkStep counts it down.
    /// </summary>
    private float waitcd;

    private Dictionary<emFaBaoState, System.Func<float, bool>> StateActs = new Dictionary<emFaBaoState, System.Func<float, bool>>();

    void Start ()
    {
        StateActs.Add(emFaBaoState.Idle, IdleStep);
        StateActs.Add(emFaBaoState.WaitAtk, WaitAtkStep);
        StateActs.Add(emFaBaoState.Atk, AtkStep);
        StateActs.Add(emFaBaoState.KnockBack, KnockBackStep);
        // None maps to null, so no step runs, move stays true, and the object still turns and
        // flies forward.
        StateActs.Add(emFaBaoState.None, null);
    }


    /// <summary>
    /// At 10 units or more it only aims TargetAng at Owner and lets FixedUpdate fly there; closer
    /// in, it slerps and moves itself, and returns false so FixedUpdate adds no second move.
    /// </summary>
    private bool IdleStep(float dt)
    {
        Vector3 dir = (Owner.transform.position - transform.position).normalized;
        if ((transform.position - Owner.transform.position).sqrMagnitude >= 10.0f*10.0f )
        {
            TargetAng = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90;
            return true;
        }
        TargetAng = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90;
        this.transform.rotation = Quaternion.Slerp(this.transform.rotation, Quaternion.Euler(0, 0, TargetAng), 2.0f * dt);
        transform.position += transform.rotation * Vector2.up * MoveSpeed * dt;

        return false;
    }




    private void BeHit(Vector3 pos)
    {
        waitcd = Random.Range(2.0f, 5.0f);

        Vector3 dir = (pos - transform.position).normalized;
        float rot = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90;

        // Faces pos with up to 30 degrees of random spread, then sets knocktarget 10 units ahead
        // along that heading.
        rot += Random.Range(-30.0f, 30.0f);
        transform.rotation = Quaternion.Euler(0, 0, rot);
        knocktarget = transform.position + transform.rotation * Vector2.up * 10.0f;
        // Starting spin of 2000 degrees per second, eased toward zero by KnockBackStep.
        knockrot = 2000.0f;
        State = emFaBaoState.KnockBack;
    }

    private bool KnockBackStep(float dt)
    {
        // Both velocities are reset on every call, so SmoothDamp carries no speed from one step to
        // the next.
        float a=0;
        Vector3 s = Vector3.one;
        transform.position = Vector3.SmoothDamp(transform.position, knocktarget, ref s, 0.1f);
        knockrot = Mathf.SmoothDamp(knockrot, 0, ref a, 0.1f);
        transform.Rotate(0, 0, knockrot * dt);

        // Ends within squared distance 10, about 3.16 units from knocktarget.
        if ((transform.position - knocktarget).sqrMagnitude <= 10.0f)
        {
            State = emFaBaoState.WaitAtk;
        }

        return false;
    }


    private bool WaitAtkStep(float dt)
    {
        float f = (transform.position - Target.transform.position).sqrMagnitude;
        // Distance flown during a half turn: with RotSpeed 360 and MoveSpeed 10 it is 0.5 s times
        // 10, or 5 units, compared as squared distance 25.
        float Atking = (180.0f / RotSpeed) * MoveSpeed;
        waitcd -= dt;
        if (f >= Atking*Atking)
        {
            if (waitcd <= 0)
                State = emFaBaoState.Atk;
            else
            {
                Vector3 zdir = (Target.transform.position - transform.position).normalized;
                TargetAng = Mathf.Atan2(zdir.y, zdir.x) * Mathf.Rad2Deg - 90;
            }
        }
        else
            TargetAng += Random.Range(-5.0f, 5.0f);
        return true;
    }

    private bool AtkStep(float dt)
    {

        Vector3 dir = (Target.transform.position - transform.position).normalized;
        TargetAng = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90;
        Vector3 rote = transform.eulerAngles;
        rote.z += Random.Range(-1.0f, 1.0f);
        transform.eulerAngles = rote;


        // Within 1 unit, each object is hit with the other's position, so both enter KnockBack.
        if ((transform.position - Target.transform.position).sqrMagnitude <= (1.0f))
        {
            BeHit(Target.transform.position);
            Target.BeHit(transform.position);
        }
        return true;
    }

    void FixedUpdate()
    {
        bool move = true;
        // The 50-unit leash is skipped during KnockBack, so a knock runs to its end before Owner
        // calls the object back.
        if (State != emFaBaoState.KnockBack && (transform.position - Owner.transform.position).sqrMagnitude > 50 * 50)
        {
            move = StateActs[emFaBaoState.Idle](Time.deltaTime);
        }
        else if(StateActs[State] != null)
            move = StateActs[State](Time.deltaTime);

        if(move)
        {
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.Euler(0, 0, TargetAng), RotSpeed * Time.deltaTime);
            transform.position += transform.rotation * Vector2.up * MoveSpeed * Time.deltaTime;
        }
    }

    void Update ()
    {
        
    }
}
