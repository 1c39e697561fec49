/*
 * Keeps the slideshow's picture lists. A background thread walks the user's Pictures, Desktop and
 * Documents folders, then each drive root that Options does not block, and queues .jpg, .gif and
 * .png files as unnamed or named Photo objects. Init starts that thread and waits until the 20th
 * photo is queued, the scan ends, Destroy is called or five seconds pass; after that the lister
 * runs slower. getNextPicture takes unnamed photos before named ones and puts each shown photo at
 * the front of a history list that photoIndex walks back and forth. List access is locked on
 * pictureQueue, while monitor carries wake-ups between the lister and Init, Restart and Destroy.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Management;
namespace mibeno
{
  static class PictureList
  {
    static string myPicturesPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
    static string myDesktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
    static string myDocumentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
    static string myComputerPath = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
    static int noImageSlide = 0;// '0 - none', '1 - first', '2 - second'
    /// <summary>
    /// Index into previousPictureQueue, where 0 is the newest shown photo and higher numbers are
    /// older ones.
    /// </summary>
    static int photoIndex = 0; //Currently displayed photo ID
    /// <summary>
    /// Used for signalling between the lister thread and Init, Restart and Destroy, and as the
    /// object the lister waits on when it throttles itself.
    /// </summary>
    static object monitor = "file list monitor";
    /// <summary>
    /// Guards the three queues and photoIndex, so the lister thread and the display calls never
    /// change the lists at the same time.
    /// </summary>
    static object pictureQueue = "picture queue monitor";
    /// <summary>
    /// Set to false only by Destroy, which stops the lister for good; cancel stops it only until
    /// Restart starts a new one.
    /// </summary>
    private static bool alive = true;
    private static bool cancel = false;
    private static bool cancelled = false;
    private static Random random = new Random();
    /// <summary>
    /// Number of queued photos at which Init's wait ends early.
    /// </summary>
    private static int startThreshold = 20;

    const int threadWaitTime = 50;

    private static List<Photo> unnamedPictureQueue;
    private static List<Photo> namedPictureQueue;
    private static List<Photo> previousPictureQueue;
    private static Thread fileListerThread;
    /// <summary>
    /// While true, addPhotoFile does not sleep on non-photo files, so the first photos are found
    /// quickly.
    /// </summary>
    private static bool startMode = true;
    
    static void notifyStartModeEnd()
    {
      // The check makes this run once per start-up, so a later 20th photo count cannot pulse
      // again.
      if (startMode == true) {
        startMode = false;
        lock (monitor) {
          Monitor.Pulse( monitor );
        }
        fileListerThread.Priority = ThreadPriority.Lowest;
      }
    }
    static bool addPhotoFile( string File )
    {
      lock (pictureQueue)
      {
        // Matching is case-sensitive, so only the exact lowercase extensions are queued.
        if (File.EndsWith(".jpg") || File.EndsWith(".gif") || File.EndsWith(".png"))
        {
          Photo p = new Photo(File);
          if (p.isUnamed())
            unnamedPictureQueue.Add(p);
          else
            namedPictureQueue.Add(p);
          // Runs under the pictureQueue lock, so the count reaches exactly 20 on one add and the
          // start-up signal fires on that add.
          if ( unnamedPictureQueue.Count + namedPictureQueue.Count == startThreshold )
          {
            notifyStartModeEnd();
          }
          return true;
        }
      }
      // After start-up, each skipped file costs 5 ms, which slows a full-drive scan.
      if ( ! startMode ) Thread.Sleep(5);
      return false;
    }
    public static void Init()
    {
      unnamedPictureQueue = new List<Photo>();
      namedPictureQueue = new List<Photo>();
      previousPictureQueue = new List<Photo>();
      fileListerThread = new Thread(new ThreadStart(listFilesThreadFunc));
      fileListerThread.Start();
      lock ( monitor )
      {
        // Returns on the pulse from the 20th photo, from the end of the scan or from Destroy, or
        // after 5000 ms at the latest.
        Monitor.Wait( monitor, 5000 );
        // Set even after a timeout, so throttling begins and any later notifyStartModeEnd call
        // does nothing.
        startMode = false;
      }
    }
    /// <summary>
    /// The lister checks cancel and pulses monitor on exit, so Restart waits for it to end before
    /// clearing cancel and reinitialising; it looks again every 50 ms, as a pulse may come before
    /// the wait.
    /// </summary>
    public static void Restart()
    {
      cancel = true;
      lock ( monitor )
      {
        while ( fileListerThread.IsAlive )
          Monitor.Wait( monitor, threadWaitTime );
      }
      startMode = true;
      cancel = false;
      photoIndex = 0;
      monitor = "picture list monitor";
      Init();
    }

    public static void Destroy()
    {
      alive = false;
      // Wakes Init or a throttled lister that is waiting on monitor, so each one sees alive is
      // false without waiting out its timeout.
      lock ( monitor ) {
        Monitor.Pulse( monitor );
      }
    }


    static void listFilesThreadFunc()
    {
      AddPhotosFromTree( myPicturesPath, null, false );
      // Each later tree excludes the folders already scanned, so a Pictures folder inside Desktop
      // is not queued twice.
      AddPhotosFromTree( myDesktopPath, new string[] { myPicturesPath }, false );
      AddPhotosFromTree( myDocumentsPath, new string[] { myPicturesPath, myDesktopPath }, false );
      string[] drives = System.Environment.GetLogicalDrives();
      foreach ( string driveName in drives )
      {
        if ( ! alive ) break;
        if ( cancel ) break;
        System.IO.DriveInfo di = new System.IO.DriveInfo( driveName );
        if ( ! Options.isBlockedDrive(di) )
        {
          System.IO.DirectoryInfo rootDir = di.RootDirectory;
          // Drive roots are scanned with wait set, so the lister pauses after each photo it finds
          // there.
          AddPhotosFromTree( rootDir.ToString(), new string[] { myPicturesPath, myDesktopPath, myDocumentsPath }, true );
          if ( ! alive ) break;
          if ( cancel ) break;
        }        
      }
      lock ( monitor ) {
        // Tells a waiting Init or Restart that the scan is over.
        Monitor.Pulse( monitor );
      }
    }
    public static Photo getValidImageFromQueue( List<Photo> queue)
    {
      Photo photo = null;
      lock ( pictureQueue )
      {
        bool invalidPhotoLoadedOnce = false;
        //Get photo index.
        int queueIndex;
        // Each picked photo is removed from the queue. Invalid ones are dropped, and the loop goes
        // on until a valid photo turns up or the queue is empty, in which case null is returned.
        do
        {
          if (queue.Count == 0)
            return null;
          queueIndex = 0;
          if ( Options.shuffle == true )
            queueIndex = random.Next(queue.Count);
          photo = queue[queueIndex];
          queue.RemoveAt(queueIndex);
        } while (!photo.isValid() && invalidPhotoLoadedOnce == false);


        if (photo != null)
          previousPictureQueue.Insert(0, photo);

      }

      return photo;
    }
    static void resetQueue()
    {
      lock (pictureQueue)
      {
        // Moves the whole history back into the queues it came from, so the slideshow starts
        // another round.
        while (previousPictureQueue.Count != 0)
        {
          Photo photo = previousPictureQueue[0];
          previousPictureQueue.RemoveAt(0);
          if (photo.isUnamed())
            unnamedPictureQueue.Add(photo);
          else
            namedPictureQueue.Add(photo);
        }
        photoIndex = 0;
      }
    }

    /// <summary>
    /// ret true if prev photo is available
    /// </summary>
    public static bool isPrev()
    {
      // With 3 photos in history, index 0 or 1 has an older photo, but index 2 is the oldest and
      // gives false.
      return photoIndex  + 1 < previousPictureQueue.Count;
    }

    public static Photo getPrevPicture()
    {
      lock ( pictureQueue )
      {

        // The lock is held around both the check and the step, so the list cannot shrink in
        // between.
        if ( ! isPrev() )
          return null;
        photoIndex++;
        return previousPictureQueue[photoIndex];
      }
    }

    public static bool isNoImage()
    {
      return noImageSlide != 0;
    }

    public static Photo getNextPicture()
    {
      Photo photo = null;
      lock ( pictureQueue )
      {

        // At index 0 the newest photo is showing, so a new one is taken from the queues. Otherwise
        // the call steps one place toward the newer end of the history.
        if ( photoIndex == 0 )
        {

          photo = getValidImageFromQueue( unnamedPictureQueue );
          if ( photo != null )
          {
            noImageSlide = 0;
            return photo;
          }

          // With the unnamed-only option set, named photos are used only when there are no
          // unnamed ones, neither new nor shown.
          if ( ! Options.displayUnamedImagesOnly || ! previousPictureQueue.Exists( p => p.isUnamed() ) )
          {
          photo = getValidImageFromQueue( namedPictureQueue );
          }
          if ( photo == null )
          {
            if ( previousPictureQueue.Count != 0 )
            {
              // With both queues empty, history goes back into the queues and the call repeats on
              // the same lock; it recurses only while history is not empty, and photos found
              // invalid are dropped.
              resetQueue();
              return getNextPicture();
            }
          }

          if ( photo != null )
          {
            noImageSlide = 0;
            return photo;
          }
          // As there's nothing to display insert 'no-image' slide
          if ( noImageSlide == 0 )
            noImageSlide = 1;
          if ( noImageSlide == 1 )
          {
            photo = new Photo( Path.Combine( Options.appPath, "images", "slide1.gif" ) );
            noImageSlide = 2;
          }
          else if ( noImageSlide == 2 )
          {
            photo = new Photo( Path.Combine( Options.appPath, "images", "slide2.gif" ) );
            noImageSlide = 1;
          }
          return photo;
        }

        // For example, at index 2 this shows the photo at index 1.
        photoIndex--;
        photo = previousPictureQueue[photoIndex];
      }
      noImageSlide = 0;
      return photo;
    }
    public static bool deleteCurrentPhoto()
    {
      lock ( pictureQueue )
      {
        // Needs a current photo in history, since the indexer is read before anything else.
        // History changes only when SendSilent reports success.
        if ( RecybleBin.SendSilent( previousPictureQueue[photoIndex].getPath() ) )
        {
          previousPictureQueue.RemoveAt( photoIndex );
          // If the oldest photo was deleted, the index steps back to stay in range. With 3 photos
          // at index 2, the count becomes 2 and the index becomes 1.
          if ( photoIndex == previousPictureQueue.Count && photoIndex > 0 )
            photoIndex--;
          return true;
        }
      }
      return false;
    }
    public static Photo getCurrentPhoto()
    {
      Photo photo;
      lock ( pictureQueue )
      {
        if ( previousPictureQueue.Count != 0 )
        {
          photo = previousPictureQueue[photoIndex];
        }
        else
        {
          // With an empty history, this fetches a photo, which also puts a real photo into
          // history.
          photo = getNextPicture();          
        }
      }
      return photo;
      
    }
    /// <summary>
    /// Funkcja przeglądająca katalogi zastępuje funkcję rekurencyjną
    /// </summary>
    /// <param name="root">katalog poczatkowy</param>
    /// <param name="ignorePaths">katalogi które zostaną pominięte. Zapisane w tablicy. 
    /// Pomijane są wszystkie pliki, których ścieżka zaczyna się od 
    /// stringa z tablicy</param>
    public static void AddPhotosFromTree( string root, string[] ignorePaths, bool wait)
    {
      // An explicit stack walks the tree depth-first without recursion, so a deep folder tree
      // cannot overflow the call stack.
      if ( isForbiddenFolder( root )) return;
      if ( cancel ) return;
      Stack<string> stack = new Stack<string>(50);

      // A missing root, e.g. an absent special folder, holds no photos.
      if ( ! Directory.Exists( root ) )
        return;
      stack.Push( root );

      while ( stack.Count > 0 )
      {
        if ( ! alive ) break;
        if ( cancel ) break;
        string dir = stack.Pop();
        string[] dirsInRoot;
        try
        {
          // If a folder's subfolders cannot be read, both its files and its subtree are skipped.
          dirsInRoot = Directory.GetDirectories( dir );
        }
        catch ( UnauthorizedAccessException )
        {
          continue;
        }
        catch ( DirectoryNotFoundException )
        {
          continue;
        }
        catch ( IOException )
        {
          continue;
        }

        bool hidden = false;
        // Files in a hidden or system folder are skipped, but its subfolders are still pushed and
        // scanned.
        if ( ( File.GetAttributes( dir ) & FileAttributes.Hidden ) == FileAttributes.Hidden )
          hidden = true;
        if ( ( File.GetAttributes( dir ) & FileAttributes.System ) == FileAttributes.System )
          hidden = true;
        if ( ! hidden )
        {
          string[] files = null;
          try
          {
            files = Directory.GetFiles( dir );
          }
          catch ( UnauthorizedAccessException )
          {
            continue;
          }
          catch ( DirectoryNotFoundException )
          {
            continue;
          }


          foreach ( string file in files )
          {
            
            try
            {
              // Ignoruj wybrane sciezki
              bool ignore = false;
              if ( ignorePaths != null )
              {
                // Matching is by string prefix on the full file path.
                foreach ( string ignorePath in ignorePaths )
                  if ( file.StartsWith( ignorePath ) )
                  {
                    ignore = true;
                    break;
                  }
              }
              if ( ! ignore )
                if ( addPhotoFile( file ) )
                {
                  if ( wait )
                  {
                    lock ( monitor )
                    {
                      // Throttles the drive scan to at most one photo per 50 ms; a pulse on
                      // monitor ends the wait early.
                      Monitor.Wait( monitor, threadWaitTime );
                    }
                  }
                }
              if ( ! alive ) return;
              if ( cancel ) return;
            }

            catch ( FileNotFoundException )
            {
              
            }
          }
        }
        // Push the subdirectories onto the stack for traversal.
        foreach ( string str in dirsInRoot )
        {
          if ( ! alive ) return;
          if ( cancel ) return;
          if ( ! isForbiddenFolder( str ) )
            stack.Push( str );
        }
        // Ends the walk once Destroy has cleared alive.
        if ( alive ) continue;
        if ( cancel ) return;
        break;
      }

    }

    private static bool isForbiddenFolder( string folderName )
    {
      // Each test is a string prefix test, so subfolders of these locations are excluded as well.
      if (
          isInFolder( folderName, Environment.GetFolderPath( Environment.SpecialFolder.ProgramFiles ) ) ||
          isInFolder( folderName, Environment.GetFolderPath( Environment.SpecialFolder.System ) )
        )
        return true;
      if ( isInFolder( folderName, Environment.GetEnvironmentVariable( "SystemRoot" ) ) )
        return true;
      if ( isInFolder( folderName, Environment.GetFolderPath( Environment.SpecialFolder.InternetCache ) ) )
        return true;
      if ( isInFolder( folderName, Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ) ) )
        return true;
      if ( Options.isBlockedPath( folderName ) )
        return true;
      return false;
    }

    /// <summary>
    /// A special folder that the host does not have (null or empty) holds nothing.
    /// </summary>
    private static bool isInFolder( string folderName, string folder )
    {
      // The comparison is case-sensitive.
      return ! String.IsNullOrEmpty( folder ) && folderName.StartsWith( folder );
    }
  }
}
