/*
 * Coroutine that spawns the current scene's plant at the lane's current waypoint, then each frame
 * moves a target point toward the lane's current waypoint and feeds it to a follow-position
 * locomotion.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RunSimmulator : MonoBehaviour
{
    public float maxSpeed = 5;

    Vector3 _target;

    CharacterPlant _plant;

    Lane _lane;

    private STTouch _touch;

    private FollowPositionLocomotion locomotion;

    IEnumerator Start()
    {
        yield return null;
        _plant = GameManager.Instance.plantManager.InstantiatePlant(GameManager.Instance.currentSceneController.currentPlant.GetPlantType());

        _lane = GetComponent<Lane>();        

        _plant.transform.position = _lane.Play(_plant.transform).position;

        locomotion = new FollowPositionLocomotion();
        _plant.SetLocomotion(locomotion);

        _target = _plant.transform.position;

        yield return null;

        while (true)
        {
            Transform waypoint = _lane.Play(_plant.transform);

            // MoveTowards caps each step at deltaTime times maxSpeed, for example 0.02 s × 5 = 0.1
            // units, without overshooting the waypoint.
            _target = Vector3.MoveTowards(_target, waypoint.position, Time.deltaTime * maxSpeed);

            locomotion.SetTarget(_target);

            yield return null;
        }
    }
}
