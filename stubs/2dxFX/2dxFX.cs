// Stand-in for the 2D effects package: the energy bar keeps its progress; the burning effect marks a seam.
using UnityEngine;

public class _2dxFX_EnergyBar : MonoBehaviour
{
    public float BarProgress = 1f;
}

public class _2dxFX_BurningFX : MonoBehaviour
{
}
