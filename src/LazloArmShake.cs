/*
 * Moves the child named Sprite around a 10-unit circle centred on its starting local position, at
 * 1 radian per second, so one full turn takes about 6.3 seconds.
 */
using UnityEngine;

public class LazloArmShake : MonoBehaviour
{
    private Transform arm;
    private Vector2 center;
    private float angle = 0;
    private float circleRadius = 10;
    private float circleSpeed = 1.0f;

    private void Start()
    {
        arm = this.transform.Find("Sprite");
        center = arm.localPosition;
    }

    void Update()
    {
        angle += circleSpeed * Time.deltaTime;
        Vector2 pos = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle)) * circleRadius;
        arm.localPosition = center + pos;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.magenta;
        Gizmos.DrawWireSphere(transform.position, 50);
    }
}
