/*
 * Abstract identifier holding one value of type T, set once by the protected constructor. Two ids
 * are equal only when their runtime types match exactly and their values give the same ToString
 * text; the hash code is the value's own hash code.
 */
using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using System;

/// <summary>
/// Class to represent a ID for a resource.
/// </summary>
namespace MivoRia.Hawk.Agent.Service.Api.Models
{
    public abstract class BaseId<T> : IBaseId<T>
    {
        private readonly T m_value;

        public T Value { get { return m_value; } }

        protected BaseId( T value )
        {
            m_value = value;
        }

        /// <summary>
        /// Leaves m_value at default(T).
        /// </summary>
        protected BaseId()
        {
        }

        public override bool Equals( Object obj )
        {
            if( obj == (object)this )
                return true;

            if( obj == null || !obj.GetType().Equals( this.GetType() ) )
                return false;
            else
            {
                return ((BaseId<T>)obj).Value.ToString() == m_value.ToString();
            }
        }

        public override int GetHashCode()
        {
            return m_value.GetHashCode();
        }

    }
}
