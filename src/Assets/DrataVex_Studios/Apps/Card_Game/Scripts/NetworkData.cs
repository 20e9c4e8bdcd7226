/*
 * An empty component whose Start and Update do nothing; it holds no state.
 */
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

public class NetworkData : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
