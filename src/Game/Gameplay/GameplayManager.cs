namespace Game.Gameplay
{
    /// <summary>
    /// Base for the director's managers: initialized first, then told when the gameplay starts.
    /// </summary>
    public class GameplayManager : BaseBehaviour
    {
        public GameplayDirector GameplayDirector { get; private set; }

        public void Initialize(GameplayDirector director)
        {
            GameplayDirector = director;
            OnInitialize(director);
        }

        public void StartGameplay()
        {
            OnStartGameplay();
        }

        protected virtual void OnInitialize(GameplayDirector director) { }

        protected virtual void OnStartGameplay() { }
    }
}
