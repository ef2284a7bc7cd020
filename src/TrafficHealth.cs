using UnityEngine;

/// <summary>
/// A traffic car's health; the car is removed when it runs out.
/// </summary>
public class TrafficHealth : MonoBehaviour
{
    public int health = 100;

    public void ChangeHealth(int amount)
    {
        health += amount;
        if (health <= 0)
            Destroy(gameObject);
    }
}
