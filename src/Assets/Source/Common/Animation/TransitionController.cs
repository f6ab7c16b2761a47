/*
 * Moves a value of any type from currentValue toward nextValue using a caller-supplied
 * interpolation function. Each Update adds speed times the frame delta to parameter, and the
 * transition ends when parameter reaches 1. Every state change (construction, Set, TransitionTo,
 * Update) recomputes cachedValue, and GetValue only returns that cache. So the caller must keep
 * calling Update, or UpdateWithCustomDt, for the value to move.
 */
using System;

using EcmaScript;

using Common.Time;

namespace Common.Animation
{
    public class TransitionController<T>
    {
        public delegate T Interpolate(T current, T next, float parameter);

        [ExposedMember]
        public T currentValue;
        [ExposedMember]
        public T nextValue;
        /// <summary>
        /// Holds the last computed value. It must be refreshed after any change to the fields it
        /// depends on, or GetValue returns stale data.
        /// </summary>
        private T cachedValue;
        
        public float parameter;
        public float speed;
        [ExposedMember]
        public int easeLevel;

        [ExposedMember]
        public bool isTransitioning;

        public Interpolate interpolationFunc;

        public TransitionController(T currentValue, Interpolate interpolationFunc)
        {
            this.currentValue = currentValue;
            this.parameter = 0;
            this.speed = 0;
            this.easeLevel = 0;
            this.isTransitioning = false;

            this.interpolationFunc = interpolationFunc;
            // isTransitioning is false here, so the cache starts equal to currentValue.
            this.cachedValue = this.CalculateValue();
        }

        [ExposedMember]
        public float easedParameter
        {
            get
            {
                float easedParameter = this.parameter;

                // easeLevel 0 gives the raw parameter; each further level applies FloatUtil.Ease
                // once more to the previous result.
                for (int i = 0; i < this.easeLevel; i++)
                    easedParameter = FloatUtil.Ease(easedParameter);

                return easedParameter;
            }
        }

        [ExposedFunction]
        public T GetValue()
        {
            return this.cachedValue;
        }

        [ExposedFunction]
        public bool IsSettledAt(T value)
        {
            return this.GetValue().Equals(value) && !this.isTransitioning;
        }

        [ExposedFunction]
        public bool IsNotSettledAt(T value)
        {
            // True when the controller is at rest on a different value, or is heading toward a
            // different target. It is false while it is heading toward this value.
            return (!this.GetValue().Equals(value) && !this.isTransitioning) || (this.isTransitioning && !this.nextValue.Equals(value));
        }
        
        private T CalculateValue()
        {
            if (this.isTransitioning)
            {
                return this.interpolationFunc(this.currentValue, this.nextValue, this.easedParameter); 
            }
            else
            {
                return this.currentValue;
            }
        }

        [ExposedFunction]
        public void TransitionTo(T nextValue, float speed)
        {
            // Starting from the cached value lets an interrupted transition continue from what is
            // currently shown instead of jumping back. With a speed of 0, parameter never grows
            // and the transition never finishes.
            this.currentValue = this.cachedValue;
            this.nextValue = nextValue;
            this.parameter = 0;
            this.speed = speed;
            this.isTransitioning = true;

            this.cachedValue = this.CalculateValue();
        }

        [ExposedFunction]
        public void Set(T nextValue)
        {
            this.currentValue = nextValue;
            this.parameter = 0;
            this.speed = 0;
            this.isTransitioning = false;

            this.cachedValue = this.CalculateValue();
        }

        public void Update()
        {
            float dt = DeltaTimeManager.dt;

            // Example: with speed 2 and dt 0.25, parameter becomes 0.5 after one update and
            // reaches 1.0 on the next, which ends the transition.
            this.parameter += this.speed * dt;

            if (this.parameter >= 1)
            {
                // Any overshoot past 1 is dropped, and the value snaps exactly to nextValue.
                this.parameter = 0;
                this.isTransitioning = false;
                
                this.currentValue = this.nextValue;
            }

            this.cachedValue = this.CalculateValue();
        }

        /// <summary>
        /// Does the same as Update but uses the caller's delta instead of DeltaTimeManager.dt.
        /// </summary>
        public void UpdateWithCustomDt(float dt)
        {
            this.parameter += this.speed * dt;

            if (this.parameter >= 1)
            {
                this.parameter = 0;
                this.isTransitioning = false;

                this.currentValue = this.nextValue;
            }

            this.cachedValue = this.CalculateValue();
        }
    }
}
