/*
 * Rocks the object about its Z axis each frame. Z rotation becomes sin(timer) × bopAmount degrees,
 * so it swings between ±bopAmount while X and Y stay as they are.
 */
using UnityEngine;

public class BopAnimation : MonoBehaviour
{
	float timer;
	public float speed = 5f;
	public float bopAmount = 10f;
	Transform trans;
	float startRotation;

	void Start()
	{
		trans = transform;

		//randomise timer
		timer = Random.Range(0, Mathf.PI);
	}

	void Update()
	{
		timer += Time.deltaTime * speed;

		Vector3 rotation = trans.rotation.eulerAngles;

		rotation.z = Mathf.Sin(timer) * bopAmount;

		trans.rotation = Quaternion.Euler(rotation);


	}
}
