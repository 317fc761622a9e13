/*
 * Simulates a one-ball Breakout on a 20 by 20 tile grid indexed tile[y, x], with y growing
 * downward toward the paddle. OnReset builds walls on the left, right and top edges, lays 90
 * bricks, draws a 4-cell paddle on row 18 and places the ball at row 12. Each UpdateBall step
 * moves the ball once by its velocity and reflects it off any non-empty neighbouring tile. Bricks
 * it touches are removed, and a bounce off the paddle steers the ball. Row 19 has no tiles between
 * the side walls, so a ball past the paddle enters it and the caller's miss check respawns it.
 */
using System;
using UnityEngine;

namespace TestBreakeout
{
    public class BreakoutGame
    {
        public const int tileSz = 20;
        /// <summary>
        /// Indexed [y, x]; setTile and checkHit take (x, y) and swap the order.
        /// </summary>
        public Tile[,] tile = new Tile[tileSz, tileSz];
        public int boardSize = 4;
        /// <summary>
        /// Magnitude of the ball velocity in cells per step; since it is below 1, one step crosses
        /// at most one cell per axis.
        /// </summary>
        public const float ballSpeed = 0.6f;
        public Vector2 ball;
        public Vector2 bvel;
        public int boardPos;
        /// <summary>
        /// When true, the ball's cell is written as Ball so the grid alone shows its position.
        /// </summary>
        public bool tileBall;
        public int brickNum;

        public bool event_regen;
        /// <summary>
        /// Set by HitBrick and the paddle code; nothing in this class clears them.
        /// </summary>
        public bool event_hitBrick;
        public bool event_hitBoard;
        /// <summary>
        /// The angle is in degrees with y pointing down, so 65 degrees at speed 0.6 gives about
        /// (0.254, 0.544), moving down and to the right.
        /// </summary>
        public void SetBallVel(float ang, float spd)
        {
            bvel.x = (float)Math.Cos(ang * Math.PI / 180) * spd;
            bvel.y = (float)Math.Sin(ang * Math.PI / 180) * spd;
        }

        /// <summary>
        /// Fraction of the displacement d needed to reach the vertical line x; a zero d.x gives an
        /// infinite or NaN float rather than an exception.
        /// </summary>
        public float timeWallX(Vector2 p, Vector2 d, float x)
        {
            return (x - p.x) / d.x;
        }

        public float timeWallY(Vector2 p, Vector2 d, float y)
        {
            return (y - p.y) / d.y;
        }
        /// <summary>
        /// Anything outside the grid reads as Wall, so a brick reported here always has in-range
        /// coordinates for HitBrick.
        /// </summary>
        public Tile checkHit(int x, int y)
        {
            if (x < 0 || x >= tileSz || y < 0 || y >= tileSz)
                return Tile.Wall;
            return tile[y, x];
        }
        public void setTile(int x, int y, Tile t)
        {
            if (x >= 0 && x < tileSz && y >= 0 && y < tileSz)
                tile[y, x] = t;
        }
        /// <summary>
        /// Not bounds-checked; callers pass only cells that checkHit reported as Brick.
        /// </summary>
        public void HitBrick(int x, int y)
        {
            tile[y, x] = Tile.Empty;
            brickNum--;
            event_hitBrick = true;
        }
        /// <summary>
        /// Steers vel in place from the hit offset (bx - boardPos)/boardSize and rescales it to
        /// ballSpeed, again only when vx was not flipped.
        /// </summary>
        public void BoundBoard2(float bx, ref Vector2 vel,Vector2 save_vel)
        {
            event_hitBoard = true;
            if (save_vel.x == vel.x)
            {
                vel.x = (bx - boardPos) / boardSize;
                vel = vel / vel.magnitude;

                vel = vel * ballSpeed;
            }
        }
        /// <summary>
        /// vel arrives by value and already reflected, while save_vel holds the pre-step velocity.
        /// If vx was not flipped this step, vx becomes (bx - boardPos)/2, keeping the reflected vy,
        /// and the pair is rescaled to ballSpeed into save_vel. E.g. a hit 1.5 right of boardPos
        /// with vy -0.544 gives about (0.486, -0.352).
        /// </summary>
        public bool BoundBoard(float bx,Vector2 vel, ref Vector2 save_vel)
        {
            event_hitBoard = true;
            if (save_vel.x == vel.x)
            {

                vel.x = (bx - boardPos) / boardSize*2;
                vel /=vel.magnitude;
                
                save_vel = vel * ballSpeed;
                return true;
            }
            return false;
        }

        /// <summary>
        /// If the ball stays in its cell it simply moves. Otherwise the side neighbour (x1,y0) and
        /// the vertical neighbour (x0,y1) each flip their axis when non-empty, and the diagonal
        /// cell is tried only when both axes change. Returns 0 on every path.
        /// </summary>
        public float MoveBall2(ref Vector2 now, ref Vector2 vel, float time)
        {
            int x0 = (int)now.x;
            int y0 = (int)now.y;
            var np = now + vel * time;
            int x1 = (int)np.x;
            int y1 = (int)np.y;
            if (x0 == x1 && y0 == y1)
            {
                now = np;
                return 0;
            }
            var save_vel = vel;
            bool bound_board = false;
            if (x0 != x1)
            {
                var t1 = checkHit(x1, y0);
                if (t1 != Tile.Empty)
                {
                    vel.x = -vel.x;
                    if (t1 == Tile.Brick)
                        HitBrick(x1, y0);
                }

            }
            if (y0 != y1)
            {
                var t2 = checkHit(x0, y1);
                if (t2 != Tile.Empty)
                {
                    vel.y = -vel.y; 
                    if (t2 == Tile.Brick)
                        HitBrick(x0, y1);
                    if (t2 == Tile.Board)
                        bound_board = BoundBoard(np.x, vel, ref save_vel);
                }
            }
            // Equal vectors mean no reflection happened yet; a paddle bounce also makes them
            // differ, because BoundBoard rewrites save_vel.
            if (y0 != y1 && x0 != x1 && save_vel==vel)
            {
                var t3 = checkHit(x1, y1);
                if (t3 != Tile.Empty)
                {
                    vel.x = -vel.x;
                    vel.y = -vel.y;
                    if (t3 == Tile.Brick)
                        HitBrick(x1, y1);
                    if (t3 == Tile.Board)
                        event_hitBoard = true;
                }
            }

            // The move restarts from the old position with the reflected velocity, so the ball
            // mirrors back rather than stopping at the contact line; e.g. y 17.8 falling at 0.544
            // onto the paddle ends near 17.26. The steered velocity replaces vel only afterwards,
            // for the next step.
            now = now + vel * time;
            if (bound_board)
                vel = save_vel;
            return 0;
        }
        /// <summary>
        /// Alternative stepper using exact crossing times: tx and ty are the fractions of the step
        /// at which the ball reaches its cell's next x and y borders. An x hit within the step
        /// takes priority; the ball is placed at the contact point, reflected, and the remaining
        /// time is returned.
        /// </summary>
        public float MoveBall(ref Vector2 now, ref Vector2 vel, float time)
        {
            var dt = vel * time;

            int ix = (int)now.x;
            int iy = (int)now.y;


            float tx;
            if (dt.x < 0)
                tx = timeWallX(now, dt, ix + 0);
            else
                tx = timeWallX(now, dt, ix + 1);
            var xInter = now + dt * tx;
            int tilex;
            if (dt.x < 0)
                tilex = ix - 1;
            else
                tilex = ix + 1;
            var tiley = iy;
            Tile th1= checkHit(tilex, tiley);

            float ty;
            if (dt.y < 0)
                ty = timeWallY(now, dt, iy + 0);
            else
                ty = timeWallY(now, dt, iy + 1);
            var yInter = now + dt * ty;

            int tiley2;
            if (dt.y < 0)
                tiley2 = iy - 1;
            else
                tiley2 = iy + 1;

            var tilex2 = ix;
            Tile th2 = checkHit(tilex2, tiley2);

            if (tx > 0 && tx <= time && th1 != Tile.Empty)
            {
                if (th1 == Tile.Brick)
                    HitBrick(tilex, tiley);
                now = xInter;
                vel.x = -vel.x;
                return time - tx;
            }
            if (ty > 0 && ty <= time && th2 != Tile.Empty)
            {
                if (th2 == Tile.Brick)
                    HitBrick(tilex2, tiley2);
                now = yInter;
                vel.y = -vel.y;
                return time - ty;
            }
            now = now + dt;
            return 0;
        }

        public void UpdateBall()
        {
            // Works on copies so the old ball cell can be cleared before the new one is marked.
            // MoveBall2 always returns 0, so the loop ends after one call.
            var tvel = bvel;
            var tpos = ball;
            float ft = 1;
            for (int i = 0; i < 4; i++)
            {
                ft = MoveBall2(ref tpos, ref tvel, ft);
                if (ft <= 0)
                    break;
            }

            if (tileBall)
                setTile((int)ball.x, (int)ball.y, Tile.Empty);
            ball = tpos;
            bvel = tvel;
            if (tileBall)
                setTile((int)ball.x, (int)ball.y, Tile.Ball);
        }

        public void OnReset(System.Random rand = null)
        {
            // Without a random source the paddle and ball both start at column 10. Otherwise the
            // ball column lies in [1,19) and the paddle up to 5 columns to its right, clamped by
            // OnMove.
            double bx = 0;
            double bp = 0;
            if (rand != null)
            {
                bx = rand.NextDouble() * (tileSz - 2) + 1;
                bp = rand.NextDouble() * 5;

            }
            OnResetBricks();
            OnResetBoard(bx+bp);
            OnRegenBall(bx);
        }
        public void OnResetBricks()
        {
            for (int x = 0; x < tileSz; x++)
                for (int y = 0; y < tileSz; y++)
                    tile[y, x] = Tile.Empty;
            // tile[x,0] and tile[x,19] fill the left and right columns, and tile[0,x] fills the
            // top row; the bottom row gets no wall.
            for (int x = 0; x < tileSz; x++)
            {
                tile[x, 0] = Tile.Wall;
                tile[x, 19] = Tile.Wall;
                tile[0, x] = Tile.Wall;

            }
            brickNum = 0;
            // Rows 5 to 9 and columns 1 to 18: 5 times 18 gives a brickNum of 90.
            for (int y = 5; y < 10; y++)
            {
                for (int x = 1; x < 19; x++)
                {
                    tile[y, x] = Tile.Brick;
                    brickNum++;
                }
            }
        }
        public void OnResetBoard(double x=0)
        {
            // An exact 0 selects the default column 10; other values truncate to int and OnMove
            // clamps them.
            boardPos=(int)(x==0?10:x);
            OnMove(0);
        }
        public void OnRegenBall(double x = 0)
        {
            if (tileBall)
                setTile((int)ball.x, (int)ball.y, Tile.Empty);
            // Always restarts at row 12, between the bricks and the paddle, heading down and right
            // at 65 degrees.
            float px = (float)(x == 0 ? 10: x);
            ball = new Vector2(px, 12);
            SetBallVel(65, ballSpeed);
        }
        /// <summary>
        /// Redraws the paddle on row 18 after clamping it inside the walls; for boardSize 4
        /// boardPos stays in 3..17 and covers columns boardPos-2 to boardPos+1.
        /// </summary>
        public void OnMove(int m)
        {
            // Clears columns 1 to 18 of row 18 first so the old paddle cells do not remain; the
            // side wall cells stay.
            for (int x = 1; x < tileSz - 1; x++)
                tile[18, x] = Tile.Empty;
            boardPos += m;
            if (boardPos < 1 + boardSize / 2)
                boardPos = 1 + boardSize / 2;
            if(boardPos-boardSize/2 + boardSize >= 19)
                boardPos = 19 + boardSize / 2-boardSize;
            for (int i = 0; i < boardSize; i++)
            {

                tile[18, boardPos - boardSize / 2 + i] = Tile.Board;
            }
        }

        /// <summary>
        /// Plain game step without the agent: a missed ball respawns at column 10, and a cleared
        /// board resets without randomness.
        /// </summary>
        public void Update()
        {
            UpdateBall();
            if (bvel.y > 0 && ball.y > tileSz-1)
                OnRegenBall();

            if (brickNum == 0)
                OnReset();
        }
    }
}
