/*
 * Starts shooter levels 22 to 25 and checks the super meter and the super each level gives. One
 * shot at a set cell fills the meter, and activating the super empties the meter and puts a super
 * bubble at the head of the queue. Each super's blast is checked by comparing the board's cells
 * before and after the shot. The hero's animation must show Idle before the first turn and Super
 * afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;
using Xunit;

namespace Lannodex.Tests
{
    /// <summary>The super meter and the four supers, on the game's shooter (levels 22 to 25, red is the super colour).</summary>
    public class SuperTests : ShooterWorld
    {
        SuperManager Super { get { return ((LannodexBubbleShooter)Shooter).super; } }

        [Fact]
        public void MeterFillsFromPopsOfTheSuperColourAndAFullMeterPutsTheSuperInTheQueue()
        {
            StartLevel(22, true);
            Assert.Equal(0f, Super.fillValue);
            // On level 22, a single shot at column 5, row 4 takes the meter from 0 to full.
            ShootAt(5, 4);
            Assert.Equal(1f, Super.fillValue);
            ((LannodexBubbleShooter)Shooter).ActivateSuper();
            Assert.Equal(MivilinBubbleType.SUPER_BOMB, Shooter.bubbleQueue.bubbles[0].bubbleType);
            Assert.Equal(0f, Super.fillValue);

            StartLevel(23, true);
            // Fill makes the meter full without any pops, which the loop below uses to reach each
            // super.
            Super.Fill();
            Assert.Equal(1f, Super.fillValue);
        }

        [Fact]
        public void EachSuperBlastsItsShapeAndItsHeroIdlesBeforeTheFirstTurnThenPlaysTheSuper()
        {
            var expected = new Dictionary<int, string>
            {
                { 22, "4,2 5,2 6,2 4,3 5,3" },
                { 23, "4,0 5,0 6,0 4,1 5,1 4,2 5,2 6,2 4,3 5,3" },
                { 24, "2,0 3,0 7,0 8,0 2,1 3,1 6,1 7,1 3,2 4,2 6,2 7,2 4,3 5,3" },
                { 25, "5,0 6,0 5,1 6,1 5,2 6,2 4,3 5,3" },
            };
            foreach (KeyValuePair<int, string> level in expected)
            {
                StartLevel(level.Key, true);
                var hero = ((MivilinBoard)Shooter.board).mivilinAnim.GetComponent<Spine.Unity.SkeletonAnimation>();
                Assert.Equal(new[] { "Idle" }, hero.AnimationState.played);
                Super.Fill();
                ((LannodexBubbleShooter)Shooter).ActivateSuper();
                List<string> before = Cells();
                ShootAt(5, 3);
                // Two seconds of engine time let the blast and the hero's animation play out.
                EngineHost.Run(2f, Host.FrameTime);
                // The removed cells are those missing after the shot, listed in the order they had
                // before it, so each expected string depends on the board's cell order.
                Assert.Equal(level.Value, string.Join(" ", before.Except(Cells())));
                Assert.Contains("Super", hero.AnimationState.played);
            }
        }

        /// <summary>
        /// Each cell is written as "col,row".
        /// </summary>
        List<string> Cells() { return Shooter.board.cells.Select(b => b.col + "," + b.row).ToList(); }
    }
}
