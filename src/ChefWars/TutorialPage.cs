namespace ChefWars
{
    /// <summary>
    /// One page of a tutorial or a chef conversation: the chef's pose, an optional picture, the
    /// line spoken and where the pointer goes on screen.
    /// </summary>
    public class TutorialPage
    {
        public string chefAnimState;
        public string image;
        public string dialogue;
        public int pointerX;
        public int pointerY;

        /// <summary>
        /// A tutorial step; the tutorial's guide speaks in the pose sylviePose.
        /// </summary>
        public TutorialPage(Tutorial tutorial)
        {
            chefAnimState = tutorial.sylviePose;
            image = tutorial.image;
            dialogue = tutorial.dialogue;
            pointerX = tutorial.pointerX;
            pointerY = tutorial.pointerY;
        }

        /// <summary>
        /// A conversation line: chefAnimState is the pose sprite id, e.g. "chef_x_neutral". Only
        /// the pose and the text are set.
        /// </summary>
        public TutorialPage(string chefAnimState, string text)
        {
            this.chefAnimState = chefAnimState;
            dialogue = text;
        }
    }
}
