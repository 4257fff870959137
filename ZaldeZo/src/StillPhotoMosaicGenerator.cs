using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using ZaldeZo;

namespace ZaldeZo
{
	/// <summary>
	/// Generation runs in three phases: single-threaded piece choice and drawing, multithreaded
	/// decoration in horizontal bands, then styler finalization.
	/// </summary>
	public abstract class StillPhotoMosaicGenerator : MultiThreadedObject
	{
		private IPhotoFactory photoFactory;
		private IStatisticsFactory stats;
		private IPhotoRepository repository;
        /// <summary>
        /// Rectangle du dessin, on peut avoir une marge à cause des BrickLayout
        /// </summary>
        private Rectangle drawRect;
		
		private PositionedPiece[,] mosaicBuffer;

        PiecesCacheManager cacheManager;
        StillPhotoMosaicProperties properties;
        private int mosaicTime; //In milliseconds
        IStylerPiecesHandler stylerPiecesHandler;
                      
		public StillPhotoMosaicGenerator(IPhotoFactory photoFactory, IStatisticsFactory statsFactory,IPhotoRepository repository) : base(true)
		{
			this.photoFactory = photoFactory;
			this.repository=repository;
			this.stats=statsFactory;
            cacheManager = new PiecesCacheManager(photoFactory);
            stylerPiecesHandler = new CachedStylerPiecesHandler(cacheManager,this.GetPieceFromPoint);
		}
		
		/// <summary>
		/// Rectangle contenant la mosaique
		/// </summary>
		protected Rectangle DrawRectangle { get { return this.drawRect; } }
        
		/// <summary>
		/// Maps a pixel in surface coordinates to its cell, e.g. X=130 with Left=10 and width 40
		/// gives column 3; the point must lie inside drawRect, and the call is only valid while
		/// mosaicBuffer is set during generation.
		/// </summary>
		public IPhoto GetPieceFromPoint(Point point)
		{
			return mosaicBuffer[
				(point.X - drawRect.Left) / properties.PieceSize.Width,
				(point.Y - drawRect.Top) / properties.PieceSize.Height].Piece;
		}
		
		/// <summary>
		/// Cree une nouvelle mosaique de photo a partir de la photo donnee en entree
		/// </summary>
		/// <param name="originalPhoto">Photo en entree</param>
		protected IPhoto GenerateMosaic(IPhoto originalPhoto,StillPhotoMosaicProperties properties)
		{
            // The hit rate is static and shared, so a reset here scopes the statistics shown by
            // AddDebugInformation to this run.
            PiecesCacheManager.ResetHitRate();
            int startTime= Environment.TickCount;
            this.properties = properties;

			originalPhoto.EnterProtectedMode();
			// Rotation is corrected before the thumbnail is built so that colours are sampled in
			// the displayed orientation.
			ImageHelper.FixPhotoRotation(ref originalPhoto,this.photoFactory);
			
			//On cree un thumbnail de la photo pour avoir un equivalent des couleurs
			ThumbnailAttributes attributes=
				new ThumbnailAttributes(properties.SurfaceSize, (properties.FitType == MosaicFitType.FitHeight ? ThumbnailFitTypes.FitHeight : ThumbnailFitTypes.FullFit));
			// Colour matching samples this thumbnail, scaled to the surface, not the full-size
			// original.
			IPhoto sourcePhoto=this.photoFactory.GetPhoto(ThumbnailCreator.FromImage(originalPhoto.RawImage,attributes));
			sourcePhoto.EnterProtectedMode();
			
            //On ajuste les niveaux pour avoir des images plus jolies
            var filter = new AutoLevelsFilter();
            // The levels are adjusted in place on the thumbnail, so both piece matching and
            // decoration see the adjusted colours.
            filter.Process(sourcePhoto);

            Bitmap outputMosaic = new Bitmap(properties.SurfaceSize.Width, properties.SurfaceSize.Height, PixelFormat.Format32bppArgb);
            this.PrepareOutputBitmap(outputMosaic);
			
			
            //Calcul de la zone de création des images
            //On prend le rectangle de la source et on l'intersecte avec le conteneur
            drawRect=Rectangle.Intersect(attributes.DrawRectangle,new Rectangle(Point.Empty,properties.SurfaceSize));
			// Ceiling makes room for a partial last column or row, e.g. a width of 1000 with
			// pieces 64 wide gives 16 columns.
			mosaicBuffer=new PositionedPiece[(int)Math.Ceiling(((float)this.drawRect.Width/(float)properties.PieceSize.Width)),(int)Math.Ceiling(((float)drawRect.Height/(float)properties.PieceSize.Height))];
			
            //Phase 1 : calcul de la position idéale de chaque pièce dans l'espace 
			PieceWorkData preparationData=new PieceWorkData(sourcePhoto, outputMosaic,this.drawRect);
			// Preparation uses one thread because it fills the whole buffer and shuffles all
			// pieces; it must finish before any band is decorated.
			this.BeginProcess(preparationData, 1,true);
			
			//On teste s'il ya eu une anomalie de calcul
			if (!preparationData.Completed)
			{
				// On failure, inputs leave protected mode before the exception and the buffer is
				// cleared.
				this.TerminateResources(originalPhoto, sourcePhoto, null);
				throw new Exception("Problème lors de la préparation des pièces");
			}
			
			IPhoto stillMosaic=this.photoFactory.GetPhoto(outputMosaic);
			stillMosaic.EnterProtectedMode();
			
            //Phase 2 : création multithreadée des pièces dans la zone de dessin
			DecorationWorkData decorationData=new DecorationWorkData(sourcePhoto,stillMosaic,this.drawRect,properties.PieceSize);
			// One band per processor; WaitForProcess blocks until every band returns.
			this.BeginProcess(decorationData,Environment.ProcessorCount);
			this.WaitForProcess();
			
			
			//On teste s'il ya eu une anomalie de calcul
			if (!decorationData.Completed)
			{
				this.TerminateResources(originalPhoto, sourcePhoto, stillMosaic);
				throw new Exception("Problème lors de la création des photos");
			}

            //Phase 3 : décoration finale de la mosaique (par exemple pour un cadre de ou un peu de noir dans les coins)
            properties.Styler.FinalizeMosaic();

			// The result only leaves protected mode here: a photo without a file keeps its bitmap
			// when released, so it stays valid and ownership passes to the caller.
			this.TerminateResources(originalPhoto, sourcePhoto, stillMosaic);

            mosaicTime = Environment.TickCount - startTime;

			return stillMosaic;
		}

        /// <summary>
        /// Libère les resources
        /// </summary>
        /// <param name="source">photo source originale</param>
        /// <param name="sourceThumbnail">thumbnail de la photo</param>
        /// <param name="dest">Mosaique finale</param>
		void TerminateResources(IPhoto source,IPhoto sourceThumbnail,IPhoto dest)
		{
			if (sourceThumbnail!=null) sourceThumbnail.ExitProtectedMode(true);
			if (source != null) source.ExitProtectedMode(true);
            // A result photo has no file, so its release only unlocks its pixels and keeps the
            // bitmap.
            if (dest != null) { dest.ExitProtectedMode(false); dest.Release(); }
            this.mosaicBuffer = null;
		}

        protected void AddWatermark(Bitmap outputBitmap, Rectangle drawRectangle, string text,Font font,Color color,bool shadow)
        {
            using (Graphics g = Graphics.FromImage(outputBitmap))
            {
                g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                SizeF size = g.MeasureString(text, font);
                // Right-aligned 10 px inside the draw area and 4 px from the top; a wide text
                // gives a negative X and is clipped.
                Point point = new Point((int)(drawRectangle.Right - size.Width) - 10, 4);
                if (shadow)
                {
                    // The shadow is offset one pixel down and right and drawn first so the
                    // coloured text lies on top of it.
                    g.DrawString(text, font, new SolidBrush(Color.Black), new Point(point.X + 1, point.Y + 1));
                }
                g.DrawString(text, font, new SolidBrush(color), point);
			}
		}

		protected void AddDebugInformation(string sourcePath,Bitmap outputBitmap)
		{
			// Counts pieces by area, so partial edge tiles are not counted; PieceSize must be
			// non-zero.
			int pieceCount = (DrawRectangle.Width * DrawRectangle.Height)/(this.properties.PieceSize.Width*this.properties.PieceSize.Height);
            if (string.IsNullOrEmpty(sourcePath)) sourcePath = "Image";
			string txt=string.Format(@"
Mosaique de : {0}
{1}
Utilisation de {2} photos 
Tailles des tuiles: {3}
Nombre de pieces dans la mosaique : {4} 
Temps: {5} , {6} ms/tuile 
Hit rate : {7} % 
Fonctionnalites : TBA 
Par Telmelor Pritatix ©2009 .NET Works
",sourcePath,DrawRectangle,this.repository.Count,properties.PieceSize,pieceCount,this.mosaicTime,(float)this.mosaicTime/(float)pieceCount,PiecesCacheManager.GetHitRate());
			Font f=new Font("Arial",7,FontStyle.Regular);
			Graphics g=Graphics.FromImage(outputBitmap);
            try
            {
                g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Near;
                format.LineAlignment = StringAlignment.Near;
                using (SolidBrush black = new SolidBrush(Color.Black), white = new SolidBrush(Color.White))
                {
                    g.DrawString(txt, f, black, new Rectangle(DrawRectangle.X + 1, DrawRectangle.Y + 1, DrawRectangle.Width, DrawRectangle.Height), format);
                    g.DrawString(txt, f, white, DrawRectangle, format);
                }
                format.Dispose();
            }
            finally
            {
                if (g != null) g.Dispose();
                f.Dispose();
            }
		}

		protected override object GenerateThreadData(GlobalData globalData,int threadId)
		{
			return null;
		}

        /// <summary>
        /// Traitement multithread utilisé pour dessiner progessivement la mosaique
        /// </summary>
		protected override void ProcessThread(GlobalData globalData,ThreadData threadData)
		{
            // Band height is rounded down to whole pieces, e.g. height 1000, 4 threads and 64 px
            // pieces give 3*64=192, so band edges meet piece edges.
            int heightStep = (properties.SurfaceSize.Height / globalData.TotalThreads / properties.PieceSize.Height) * properties.PieceSize.Height;
            //On calcul la bande en y que le thread doit traiter
            int startY = threadData.Id * heightStep; 
	        // The last thread takes all remaining rows, including the rounding leftover.
	        int endY = (threadData.Id == globalData.TotalThreads - 1 ? properties.SurfaceSize.Height : Math.Min((threadData.Id + 1) * heightStep, properties.SurfaceSize.Height)); 
            //On récupère le rectangle du dessin et on borne startY, endY 
            Rectangle rect = (globalData.Data as MosaicWorkData).Area; 
            // Bands are clamped to the draw area, so a band lying wholly outside it gives startY
            // >= endY and does no work.
            startY = Math.Max(startY, rect.Top); 
            endY = Math.Min(endY, rect.Bottom); 

            if (globalData.Data is DecorationWorkData) 
            { 
                this.DecorateMosaic(globalData, threadData, startY, endY); 
            } 
            else if (globalData.Data is PieceWorkData) 
            { 
                this.PrepareMosaic(globalData, threadData, startY, endY);
            }
		}

        protected virtual void PrepareOutputBitmap(Bitmap outputBitmap)
        {
        }

        private void PrepareMosaic(GlobalData global,ThreadData thread,int startY,int endY)
		{
			PieceWorkData preparationData=global.Data as PieceWorkData;
			IPhoto sourceThumb=preparationData.Photo;
			Bitmap mosaic=preparationData.OutputBitmap;
			Rectangle drawRectangle=preparationData.Area;

			int i=0;
            int pieceColorPixelCount = properties.PieceSize.Width * properties.PieceSize.Height;
            List<PositionedPiece> pieces = new List<PositionedPiece>();

            int realX = drawRectangle.Left;
            while (realX < drawRectangle.Right)
            {
                int realY = startY;
                // y is relative to the area top, so y/PieceSize.Height is the buffer row, while
                // realY moves in surface coordinates.
                for (int y = startY - drawRectangle.Top; realY < endY; y += properties.PieceSize.Height)
                {
                    //On calcule la couleur moyenne associee a cette position
                    Rectangle r = Rectangle.FromLTRB(realX, realY, Math.Min(realX + this.properties.PieceSize.Width, drawRectangle.Right - 1), Math.Min(realY + this.properties.PieceSize.Height, drawRectangle.Bottom - 1));
                    LabColor color = this.stats.ComputeAreaColor(sourceThumb,r);
                    //On cherche dans le repository la photo associee
                    IPhoto piecePhoto = repository.PiecesMap.GetSimilarPiece(color, this.properties.Styler.UseRandomness);
                    PositionedPiece piece = new PositionedPiece(piecePhoto, new Point(i, y / properties.PieceSize.Height), new Point(realX, realY), color);
                    mosaicBuffer[i, y / properties.PieceSize.Height] = piece;
                    pieces.Add(piece);
                    preparationData.Progress += pieceColorPixelCount;
                    // Each phase counts up to the total area, so the division by twice the area
                    // makes the colour pass fill the first half of progress and drawing the second
                    // half.
                    thread.Progress = preparationData.Progress / (preparationData.GetTotalArea()*2f);
                    color = null;
                    //on incremente realY pour éviter des divisions pénalisantes
                    realY+=this.properties.PieceSize.Height;
                }
                i++;
                realX+=this.properties.PieceSize.Width;
            }
			
			//On melange les photos pour etre sur que les tuiles adjacentes n'appartiennent pas a la meme photo
            properties.Styler.PrepareMosaic(drawRectangle, properties.PieceSize, mosaicBuffer);
            //On dessine les pieces dans un ordre aleatoire
            ArrayUtilities.Shuffle<PositionedPiece>(pieces);
			
			//on recupere les donnnes le graphique de la mosaique
			using(Graphics g=Graphics.FromImage(mosaic))
            {
                // The clip keeps pieces that overhang, such as rotated, shadowed or bricked ones,
                // from being drawn outside the draw area.
                g.SetClip(drawRectangle);
				
				g.TextRenderingHint=TextRenderingHint.AntiAlias;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.CompositingQuality = CompositingQuality.HighQuality;

				//Finalement on ecrit dans le graphics de la photo mosaique
                foreach (PositionedPiece piece in pieces)
                {
                    properties.Styler.DrawPiece(g, piece.Location, piece.Index, properties.PieceSize, piece.Color,this.stylerPiecesHandler);
                    preparationData.Progress += pieceColorPixelCount;
                    thread.Progress = preparationData.Progress / (preparationData.GetTotalArea() * 2f);
                }
			}//Using (Graphics)
			
			// Set only after every piece is drawn; GenerateMosaic throws when this stays false.
			preparationData.Completed=true;
		}
		
		/// <summary>
		/// Méthode qui sera appelée en parallèle pour construire la mosaique
		/// </summary>
		/// <param name="startY">debut de la bande horizontale</param>
		/// <param name="endY">fin de la bande horizontale</param>
		private void DecorateMosaic(GlobalData global,ThreadData thread,int startY,int endY)
		{
			//Chaque thread traite une bande horizontale
			DecorationWorkData decorationData=global.Data as DecorationWorkData;
			IPhoto originalPhoto=decorationData.Photo;
			IPhoto destPhoto=decorationData.MosaicPhoto;
			Rectangle drawRectangle=decorationData.Area;

            properties.Styler.DecorateMosaic(originalPhoto, destPhoto, Rectangle.FromLTRB(drawRectangle.Left, startY, drawRectangle.Right, endY), properties.PieceSize);

            // Any band thread can set this, so it records that at least one band finished, not
            // that all of them did.
            decorationData.Completed = true;
        }

        /// <summary>
        /// Donnees communes aux traitements multithreads
        /// </summary>
        private class MosaicWorkData
        {
            public IPhoto Photo;
            public Rectangle Area;
            public int Progress;
            public bool Completed;
            private int totalArea;

            public MosaicWorkData(IPhoto photo, Rectangle area)
            {
                Area = area;
                Photo = photo;
                SetTotalArea(area.Width * area.Height);
            }

            public int GetTotalArea()
            {
                return totalArea;
            }

            private void SetTotalArea(int value)
            {
                totalArea = value;
            }
        }

        /// <summary>
        /// Donnees de la phase de decoration de la mosaique
        /// </summary>
        private sealed class DecorationWorkData : MosaicWorkData
        {
            public IPhoto MosaicPhoto;

            public DecorationWorkData(IPhoto photo, IPhoto mosaicPhoto, Rectangle area, Size pieceSize) : base(photo, area)
            {
                MosaicPhoto = mosaicPhoto;
            }
        }

        /// <summary>
        /// Donnees de la phase de preparation des pieces
        /// </summary>
        private sealed class PieceWorkData : MosaicWorkData
        {
            public Bitmap OutputBitmap;

            public PieceWorkData(IPhoto photo, Bitmap outputBitmap, Rectangle area) : base(photo, area)
            {
                OutputBitmap = outputBitmap;
            }
        }
	}

}
