/*
 * Base class for a UI element that shows one resource source. Bind subscribes to the source's
 * ResourceChanged event and draws it at once. Later changes redraw with immediate set to false so
 * subclasses can animate. Unbind unsubscribes, and OnDestroy calls it so a source does not keep
 * calling a destroyed widget.
 */
using UnityEngine;

namespace Sytatia
{
    public abstract class PlayerResourceWidget : MonoBehaviour
    {
        IPlayerResourceSource boundSource;

        public IPlayerResourceSource BoundSource => boundSource;

        public void Bind(IPlayerResourceSource source)
        {
            // Rebinding the same source only redraws it, without a second subscription.
            if (ReferenceEquals(boundSource, source))
            {
                RefreshVisual(true);
                return;
            }

            // Unbind runs OnSourceUnbound for the previous source, so Bind(null) acts as an
            // unbind.
            Unbind();
            boundSource = source;
            if (boundSource == null)
            {
                return;
            }

            boundSource.ResourceChanged += OnResourceChanged;
            RefreshVisual(true);
        }

        public void Unbind()
        {
            if (boundSource == null)
            {
                return;
            }

            boundSource.ResourceChanged -= OnResourceChanged;
            boundSource = null;
            OnSourceUnbound();
        }

        protected abstract void ApplyResourceValue(
            float current,
            float maximum,
            bool isAvailable,
            bool immediate);

        protected virtual void OnSourceUnbound()
        {
        }

        protected static float GetNormalizedValue(float current, float maximum)
        {
            // A maximum at or near zero yields 0 instead of dividing. Otherwise 30 of 100 gives
            // 0.3, and 150 of 100 is clamped to 1.
            return maximum <= Mathf.Epsilon
                ? 0f
                : Mathf.Clamp01(current / maximum);
        }

        protected virtual void OnDestroy()
        {
            Unbind();
        }

        void OnResourceChanged(IPlayerResourceSource source)
        {
            // Ignores events from a source this widget no longer holds.
            if (ReferenceEquals(source, boundSource))
            {
                RefreshVisual(false);
            }
        }

        void RefreshVisual(bool immediate)
        {
            if (boundSource == null)
            {
                return;
            }

            ApplyResourceValue(
                boundSource.CurrentValue,
                boundSource.MaximumValue,
                boundSource.IsResourceAvailable,
                immediate);
        }
    }
}
