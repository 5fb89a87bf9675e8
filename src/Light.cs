/*
 * Makes a 2D light flicker in stepped levels by sampling Perlin noise over time and snapping it to
 * a fixed number of bands between a minimum and maximum intensity.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

[RequireComponent(typeof(Light2D))]
[ExecuteAlways]
public class Light : MonoBehaviour {
    private Light2D light2D;

    [SerializeField] private float minLight = 0.9f;
    [SerializeField] private float maxLight = 1.1f;
    [SerializeField] private float speed = 1;
    [SerializeField] private float step = 5;

    private void OnEnable() {
        light2D = GetComponent<Light2D>();
    }

    private void Update() {
        // With step 5, noise 0.63 becomes floor(3.15) / 5 = 0.6, giving an intensity of Lerp(0.9,
        // 1.1, 0.6) = 1.02.
        light2D.intensity = Mathf.Lerp(minLight, maxLight, Mathf.Floor(Mathf.PerlinNoise1D(Time.time * speed) * step) / step);
    }
}
