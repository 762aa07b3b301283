namespace GLib
{
    public abstract class Component
    {
        public Entity m_entity;

        public Component(Entity entity) 
        {
            m_entity = entity;
        }

        /// <summary>
        /// This constructor leaves m_entity null until TransferComponent or a direct assignment
        /// sets it.
        /// </summary>
        public Component() { }

        public abstract void Update(float deltaTime);

        public virtual void Destroy()
        {
            m_entity = null;
        }

        /// <summary>
        /// By default several updates are folded into one. For example, 3 updates at 0.02 become a
        /// single Update(0.06). Override this where steps must run separately.
        /// </summary>
        public virtual void MultiUpdate(int updateCount, float deltaTime)
        {
            Update(updateCount * deltaTime);
        }

        /// <summary>
        /// This is to handle state persistence.
        /// Components that would like to use PropertySaver can 
        /// use this to return a serializable state structure that 
        /// can contain EntityIDPointers.
        /// </summary>
        public abstract object GetPersistentData();
    }
}
