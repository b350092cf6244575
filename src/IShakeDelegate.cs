/*
 * Notifies the delegate when a shake is activated.
 */
using UnityEngine;
using AssetKits.ParticleImage;

public interface IShakeDelegate
{
    void shakeActivated();
}
